namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// An image a virtual server can start from, reduced to what the
/// operator needs when choosing: the name, the architecture, the type of
/// the principal volume, and whether the image is available.
/// </summary>
public sealed record ScalewayImage(
    string Id,
    string Name,
    string Arch,
    string RootVolumeType,
    bool IsAvailable)
{
    /// <summary>The name followed by the architecture and the principal volume type, as they are shown.</summary>
    public string DisplayName => Name + " (" + Arch + ", " + RootVolumeType + ")";
}
