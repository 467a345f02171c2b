using System;
using System.Collections.Generic;
using System.Linq;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

/// <summary>
/// One verified Scaleway connection.
/// </summary>
/// <remarks>
/// The platform exposes one address, reached over HTTPS on the standard port.
/// </remarks>
public sealed class ScalewayEndpoint
{
    /// <summary>The header that carries the API key. Scaleway has no basic authentication.</summary>
    public const string AuthHeader = "X-Auth-Token";

    /// <summary>Joins one query argument to the next.</summary>
    private const string ArgumentSeparator = "&";

    /// <summary>Joins a query argument's key to its value.</summary>
    private const string ValueSeparator = "=";

    private static readonly Uri ApiAddress = new UriBuilder(Uri.UriSchemeHttps, ScalewayConnectionDefaults.Host, ScalewayConnectionDefaults.Port).Uri;

    private readonly string _secretKey;

    private ScalewayEndpoint(string secretKey, string projectId)
    {
        _secretKey = secretKey;
        ProjectId = projectId;
    }

    /// <summary>Gets the one fixed address.</summary>
    public Uri BaseAddress => ApiAddress;

    /// <summary>Gets the project payments are charged against and names run under.</summary>
    public string ProjectId { get; }

    /// <summary>Builds an endpoint from the connection the operator supplied.</summary>
    /// <param name="server">The connection the operator supplied.</param>
    /// <returns>The endpoint, or nothing when the connection is not Scaleway API with a usable key.</returns>
    public static ScalewayEndpoint? TryCreate(PanelServerConnection server)
    {
        string? secretKey = server.ApiToken;
        // The key goes into the auth header as it stands, so a whitespace or control character (a
        // CR or LF included) makes the connection unusable. A connection without SSL is refused
        // too.
        if (!server.UseSsl || string.IsNullOrWhiteSpace(secretKey) || secretKey.Any(IsUnsafeInHeader))
        {
            return null;
        }

        // The project id is trimmed before the check. A missing AccountId becomes null, which
        // IsValid rejects.
        string? projectId = server.AccountId?.Trim();
        if (!ScalewayIds.IsValid(projectId))
        {
            return null;
        }

        // The host check runs last. A connection only counts as the API when the key and project
        // id already passed.
        return IsApiServer(server) ? new ScalewayEndpoint(secretKey, projectId) : null;
    }

    /// <summary>Builds one absolute address under the base address.</summary>
    /// <param name="path">The absolute request path.</param>
    /// <param name="query">Query arguments, in order.</param>
    /// <returns>The request address.</returns>
    public Uri Resolve(string path, IEnumerable<KeyValuePair<string, string>> query)
    {
        // Each key and value is escaped on its own, so a "&" or "=" inside a value cannot split or
        // merge arguments. For example, ("name", "a b") becomes "name=a%20b".
        string arguments = string.Join(
            ArgumentSeparator,
            query.Select(pair => Uri.EscapeDataString(pair.Key) + ValueSeparator + Uri.EscapeDataString(pair.Value)));
        // The given path replaces any path on the base address, so callers must pass the full
        // absolute path.
        return new UriBuilder(BaseAddress) { Path = path, Query = arguments }.Uri;
    }

    /// <summary>The key for one request. Never logged, printed, or returned.</summary>
    /// <returns>The key.</returns>
    public string SecretKey() => _secretKey;

    /// <inheritdoc/>
    public override string ToString() => $"ScalewayEndpoint {{ BaseAddress = {BaseAddress}, ProjectId = {ProjectId}, SecretKey = *** }}";

    private static bool IsApiServer(PanelServerConnection server)
    {
        // The hostname match ignores case. A missing port means the HTTPS default, so only null or
        // 443 is accepted.
        return string.Equals(server.Hostname, ScalewayConnectionDefaults.Host, StringComparison.OrdinalIgnoreCase)
            && (server.Port is null || server.Port == ScalewayConnectionDefaults.Port);
    }

    private static bool IsUnsafeInHeader(char character) => char.IsWhiteSpace(character) || char.IsControl(character);
}
