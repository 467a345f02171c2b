using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain
{
    /// <summary>
    /// The zones Scaleway's API is rooted in. Every endpoint is scoped by one of their names.
    /// </summary>
    public static class ScalewayZones
    {
        /// <summary>
        /// The length every well-formed zone name has: a two-letter country, a hyphen, a
        /// three-letter city, a hyphen and a digit.
        /// </summary>
        public const int Length = 8;

        /// <param name="zone">The zone's name.</param>
        /// <returns>Whether the name has the shape of a zone: two lowercase letters, a hyphen, three lowercase letters, a hyphen, and a digit from 1 to 9.</returns>
        public static bool IsValid([NotNullWhen(true)] string? zone) =>
            zone is { Length: Length }
            && IsLetter(zone[0]) && IsLetter(zone[1])
            && zone[2] == '-'
            && IsLetter(zone[3]) && IsLetter(zone[4])
            && IsLetter(zone[5])
            && zone[6] == '-'
            && zone[7] is >= '1' and <= '9';

        /// <summary>
        /// Only ASCII lowercase counts. Uppercase is rejected, and so are letters from other
        /// scripts that char.IsLower would accept.
        /// </summary>
        private static bool IsLetter(char character) =>
            character is >= 'a' and <= 'z';
    }
}
