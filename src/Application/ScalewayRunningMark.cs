using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application;

/// <summary>
/// The WasRunning mark a plan change keeps: set before a running server is stopped for the move,
/// and cleared once the server has been powered on again.
/// </summary>
internal static class ScalewayRunningMark
{
    /// <summary>Records that the server was running before it was stopped.</summary>
    public static Task SetAsync(IScalewayMarks marks, string serverId, CancellationToken ct) =>
        marks.SetAsync(serverId, ScalewayMark.WasRunning, true, ct);

    /// <summary>
    /// Powers the server on when the mark is set and clears the mark once that worked. A failed
    /// power-on is returned and the mark stays; without the mark there is nothing to do.
    /// </summary>
    public static async Task<ScalewayFailure?> RestoreAsync(
        IScalewayApi api, IScalewayMarks marks, ScalewayServerRef server, CancellationToken ct)
    {
        if (!await marks.IsSetAsync(server.Id, ScalewayMark.WasRunning, ct))
        {
            return null;
        }

        var powered = await api.PowerOnAsync(server, ct);
        if (powered.Failure is { } failure)
        {
            return failure;
        }

        await marks.SetAsync(server.Id, ScalewayMark.WasRunning, false, ct);
        return null;
    }
}
