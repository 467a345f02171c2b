using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain
{
    /// <summary>
    /// One of a server's volumes, as a handle hostpanel keeps.
    /// </summary>
    /// <param name="Id">Scaleway's identifier for the volume, of either kind.</param>
    /// <param name="Kind">Which endpoint holds the volume.</param>
    public sealed record ScalewayVolume(string Id, ScalewayVolumeKind Kind);
}
