using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain
{
    /// <summary>
    /// The tags a server carries: the tag that links it to a hostpanel service, and tags
    /// that carry authorized keys.
    /// </summary>
    public static class ScalewayTags
    {
        /// <summary>The tag's first word, the service identifier follows it verbatim.</summary>
        public const string ServicePrefix = "hostpanel-service-";

        /// <summary>
        /// The prefix that marks a tag as key material rather than ownership: the rest of the
        /// tag is the key's type, an underscore, then the key's body.
        /// </summary>
        public const string AuthorizedKeyPrefix = "AUTHORIZED_KEY=";

        /// <summary>
        /// The longest length a key's body may have to be put in a tag.
        /// </summary>
        private const int MaxKeyBodyLength = 1024;

        /// <summary>
        /// The key types a public key line may start with to be put in a tag.
        /// </summary>
        private static readonly string[] KeyTypes =
        [
            "ssh-ed25519", "ssh-rsa", "ecdsa-sha2-nistp256",
            "ecdsa-sha2-nistp384", "ecdsa-sha2-nistp521"
        ];

        /// <summary>
        /// The tag that stamps a server with the hostpanel service it is being built for.
        /// </summary>
        /// <param name="serviceId">The identifier of the hostpanel service.</param>
        /// <returns>The tag.</returns>
        public static string ForService(int serviceId) =>
            ServicePrefix + serviceId.ToString(CultureInfo.InvariantCulture);

        /// <param name="sshPublicKey">A public key line, as <c>ssh-keygen</c> writes one.</param>
        /// <returns>
        /// The tag that carries it, or <see langword="null" /> when the line does not have the
        /// shape of one: a known key type, and a body of base64 characters no longer than the limit.
        /// </returns>
        public static string? ForAuthorizedKey(string sshPublicKey)
        {
            // Runs of spaces collapse to one split, but tabs do not split at all. A line of "type
            // body comment" gives three parts, and the comment is left out of the tag.
            var parts = sshPublicKey.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Two or three parts are allowed: type, body, and an optional one-word comment. A
            // comment with spaces in it makes four parts and is rejected. The type must match
            // exactly, case included.
            return parts.Length < 2 || parts.Length > 3 || !KeyTypes.Contains(parts[0], StringComparer.Ordinal)
                || parts[1].Length > MaxKeyBodyLength || !parts[1].All(IsBase64Character)
                    ? null
                : AuthorizedKeyPrefix + parts[0] + "_" + parts[1];
        }

        /// <summary>
        /// Only ASCII counts here. char.IsLetterOrDigit would also let through letters and digits
        /// from other scripts.
        /// </summary>
        private static bool IsBase64Character(char character) =>
            character is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9' or '+' or '/' or '=';

        /// <param name="tags">Every tag on a server.</param>
        /// <param name="serviceId">The identifier of the hostpanel service.</param>
        /// <returns>Whether that service is the one the tags name.</returns>
        public static bool IsOwnedBy(IReadOnlyList<string> tags, int serviceId) =>
            tags.Contains(ForService(serviceId), StringComparer.Ordinal);
    }
}
