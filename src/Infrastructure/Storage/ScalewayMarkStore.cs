/*
 * Persists per-server marks and a pending volume list as entries in the plugin key-value store,
 * with keys built by ScalewayMarkKeys from the server id. A mark counts as set whenever its key
 * holds any value, and unsetting deletes the key rather than storing a false value.
 */
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Storage;

/// <summary>Scaleway's private marker representation over the SDK's generic key-value store; the marks themselves are owned by the application.</summary>
internal sealed class ScalewayMarkStore(IPluginStore store) : IScalewayMarks
{
    public async Task<bool> IsSetAsync(string serverId, ScalewayMark mark, CancellationToken ct) =>
        await store.GetAsync(ScalewayMarkKeys.For(serverId, mark), ct) is not null;

    public async Task SetAsync(string serverId, ScalewayMark mark, bool present, CancellationToken ct)
    {
        var key = ScalewayMarkKeys.For(serverId, mark);
        if (present)
        {
            await store.SetAsync(key, ScalewayMarkKeys.SetValue, ct);
        }
        else
        {
            await store.RemoveAsync(key, ct);
        }
    }

    /// <summary>
    /// Whatever GetAsync returns, including for a missing key, goes straight to
    /// ScalewayVolumes.Parse.
    /// </summary>
    public async Task<IReadOnlyList<ScalewayVolume>?> GetPendingVolumesAsync(string serverId, CancellationToken ct) =>
        ScalewayVolumes.Parse(await store.GetAsync(ScalewayMarkKeys.ForVolumes(serverId), ct));

    public async Task SetPendingVolumesAsync(string serverId, IReadOnlyList<ScalewayVolume> volumes, CancellationToken ct)
    {
        var key = ScalewayMarkKeys.ForVolumes(serverId);
        // An empty list deletes the key, so a later read behaves exactly as if no volumes had ever
        // been stored.
        if (volumes.Count == 0)
        {
            await store.RemoveAsync(key, ct);
        }
        else
        {
            await store.SetAsync(key, ScalewayVolumes.Format(volumes), ct);
        }
    }

    public async Task ClearAsync(string serverId, CancellationToken ct)
    {
        // Enumerating the enum at run time means a newly added mark gets cleared too; removals run
        // one at a time.
        foreach (var mark in Enum.GetValues<ScalewayMark>())
        {
            await store.RemoveAsync(ScalewayMarkKeys.For(serverId, mark), ct);
        }

        // The volume list has its own key, so the loop above does not remove it.
        await store.RemoveAsync(ScalewayMarkKeys.ForVolumes(serverId), ct);
    }
}
