namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The module's own definition keys.
/// </summary>
public static class ScalewayConfigKeys
{
    /// <summary>
    /// The selected zone, such as <c>fr-par-1</c>.
    /// </summary>
    public const string Zone = "zone";
}
