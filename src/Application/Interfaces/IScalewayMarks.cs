using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;

/// <summary>
/// What the plugin remembers that Scaleway does not keep. Keyed by server id so any identity
/// alias of the same server shares one entry. The marks are self-healing — the caller removes a
/// mark the instant the condition it stands for stops being true.
/// </summary>
public interface IScalewayMarks
{
    /// <summary>Whether the mark is set.</summary>
    Task<bool> IsSetAsync(string serverId, ScalewayMark mark, CancellationToken ct);

    /// <summary>Sets or removes the mark.</summary>
    Task SetAsync(string serverId, ScalewayMark mark, bool present, CancellationToken ct);

    /// <summary>The block volumes the last create left unattached, empty when none.</summary>
    Task<IReadOnlyList<ScalewayVolume>> GetPendingVolumesAsync(string serverId, CancellationToken ct);

    /// <summary>Records the block volumes the last create left unattached, in allocation order.</summary>
    Task SetPendingVolumesAsync(
        string serverId, IReadOnlyList<ScalewayVolume> volumes, CancellationToken ct);

    /// <summary>Clears every marker for the server.</summary>
    Task ClearAsync(string serverId, CancellationToken ct);
}
