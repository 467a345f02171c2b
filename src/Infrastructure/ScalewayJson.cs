using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;

/// <summary>
/// How the client reads what the platform answers and writes what it sends, so one set of rules is not
/// spelled twice. Every wire DTO carries its JSON name on the member itself, so the default options are
/// all that is needed.
/// </summary>
internal static class ScalewayJson
{
    /// <summary>The rules every read of the platform's answer goes through.</summary>
    public static readonly JsonSerializerOptions Options = new();
}
