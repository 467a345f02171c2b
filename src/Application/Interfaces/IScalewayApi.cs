using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;

/// <summary>
/// The Instance API port — the provisioning and lifecycle operations, each zone-scoped.
/// Adapters return the outcome in a <see cref="ScalewayResult{T}"/>; no HTTP type crosses this
/// port.
/// </summary>
public interface IScalewayApi
{
    /// <summary>Fetches one server.</summary>
    Task<ScalewayResult<ScalewayServer>> GetServerAsync(ScalewayServerRef server, CancellationToken ct);

    /// <summary>Finds the servers whose name matches exactly, across the zone's pages.</summary>
    Task<ScalewayResult<IReadOnlyList<ScalewayServer>>> FindServersByNameAsync(
        string zone, string name, CancellationToken ct);

    /// <summary>
    /// Fetches one page of the zone's servers. The cursor pages; the caller decides how many
    /// pages it wants.
    /// </summary>
    Task<ScalewayResult<ScalewayPage<ScalewayServer>>> ListServersAsync(
        string zone, string? cursor, CancellationToken ct);

    /// <summary>Lists the zone's commercial types.</summary>
    Task<ScalewayResult<IReadOnlyList<ScalewayPlan>>> ListPlansAsync(string zone, CancellationToken ct);

    /// <summary>Lists the zone's images.</summary>
    Task<ScalewayResult<IReadOnlyList<ScalewayImage>>> ListImagesAsync(string zone, CancellationToken ct);

    /// <summary>Fetches one image, public or private.</summary>
    Task<ScalewayResult<ScalewayImage>> GetImageAsync(
        string zone, string imageId, CancellationToken ct);

    /// <summary>Lists the other plans the server's root volume could be resized to.</summary>
    Task<ScalewayResult<IReadOnlyList<string>>> ListCompatibleTypesAsync(
        ScalewayServerRef server, CancellationToken ct);

    /// <summary>Creates the server and returns it as the provider created it.</summary>
    Task<ScalewayResult<ScalewayServer>> CreateServerAsync(ScalewayNewServer server, CancellationToken ct);

    /// <summary>Powers the server on.</summary>
    Task<ScalewayResult<ScalewayServer>> PowerOnAsync(ScalewayServerRef server, CancellationToken ct);

    /// <summary>Powers the server off.</summary>
    Task<ScalewayResult> PowerOffAsync(ScalewayServerRef server, CancellationToken ct);

    /// <summary>Reboots the server.</summary>
    Task<ScalewayResult> RebootAsync(ScalewayServerRef server, CancellationToken ct);

    /// <summary>Changes the server's plan.</summary>
    Task<ScalewayResult> ChangeTypeAsync(
        ScalewayServerRef server, string commercialType, CancellationToken ct);

    /// <summary>Deletes the server together with its root volume.</summary>
    Task<ScalewayResult> DeleteServerAsync(ScalewayServerRef server, CancellationToken ct);

    /// <summary>Deletes a block volume left behind once its server is gone.</summary>
    Task<ScalewayResult> DeleteVolumeAsync(
        string zone, ScalewayVolume volume, CancellationToken ct);
}
