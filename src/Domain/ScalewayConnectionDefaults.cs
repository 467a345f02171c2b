namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The endpoint facts the definition prefills.
/// </summary>
public static class ScalewayConnectionDefaults
{
    /// <summary>The API host.</summary>
    public const string Host = "api.scaleway.com";

    /// <summary>The TCP port.</summary>
    public const int Port = 443;
}
