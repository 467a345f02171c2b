/*
 * Power and suspension actions for a Scaleway server share one path:
 * ScalewayServerAccess.LoadAsync fetches the server, a load failure becomes a panel result through
 * ActionFor, and only then are the suspension mark and power state checked before at most one
 * power call. The suspension mark is shared state kept in IScalewayMarks, keyed by the server's
 * location id. Start and Reboot refuse while it is set, Suspend sets it and Unsuspend clears it.
 * An action that finds the server already as wanted returns AlreadyDone without calling the API.
 */
using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Microsoft.Extensions.Logging;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application;

/// <summary>
/// The plugin's power and suspension actions — start, stop, reboot, suspend,
/// unsuspend — against the managed instance. Every one reads the instance first,
/// so the action sees its real, current state rather than echoing back the
/// requested state.
/// </summary>
internal sealed class ScalewayPowerOperations(ILogger logger, IScalewayMarks marks)
{
    private readonly ILogger _logger = logger;
    private readonly IScalewayMarks _marks = marks;

    /// <summary>Powers the instance on.</summary>
    public async Task<PanelActionResult> StartAsync(IScalewayApi api,
        PanelService service,
        CancellationToken ct)
    {
        ScalewayResult<ScalewayServer> inspection = await ScalewayServerAccess.LoadAsync(api, service, ct);

        if (inspection.Failure is { } refused) return ScalewayServerAccess.ActionFor(refused);
        ScalewayServer server = inspection.Value;

        // The mark is checked before the power state, so a suspended service gets the Suspended
        // result even when its server is already running.
        if (await _marks.IsSetAsync(server.Location.Id, ScalewayMark.Suspended, ct))
            return ScalewayServerAccess.Suspended();

        // Running is answered before RequireSettled, so the settled requirement is applied only
        // when a power-on is actually needed.
        if (server.IsRunning) return PanelActionResult.AlreadyDone();
        ScalewayServerAccess.RequireSettled(server);

        // A failed power-on is mapped to its panel result and skips the success log.
        if ((await api.PowerOnAsync(server.Location, ct)).Failure is { } problem) return ScalewayServerAccess.ActionFor(problem);

        _logger.LogInformation("Scaleway server of service {ServiceId} powered on.", service.ServiceId);
        return PanelActionResult.Done();
    }

    /// <summary>Powers the instance off.</summary>
    public async Task<PanelActionResult> StopAsync(IScalewayApi api,
        PanelService service,
        CancellationToken ct)
    {
        ScalewayResult<ScalewayServer> inspection = await ScalewayServerAccess.LoadAsync(api, service, ct);

        if (inspection.Failure is { } refused) return ScalewayServerAccess.ActionFor(refused);
        ScalewayServer server = inspection.Value;
        // Stop never consults the suspension mark, so a suspended service can still be powered
        // off.
        if (server.IsPoweredOff) return PanelActionResult.AlreadyDone();
        ScalewayServerAccess.RequireSettled(server);

        ScalewayResult result = await api.PowerOffAsync(server.Location, ct);
        // Logged only when the call reported no failure; the result itself is mapped below either
        // way.
        if (result.Failure is null) _logger.LogInformation("Scaleway server of service {ServiceId} powered off.", service.ServiceId);

        return ScalewayServerAccess.ActionFor(result, PanelActionResult.Done());
    }

    /// <summary>Reboots the instance.</summary>
    public async Task<PanelActionResult> RebootAsync(IScalewayApi api,
        PanelService service,
        CancellationToken ct)
    {
        ScalewayResult<ScalewayServer> inspection = await ScalewayServerAccess.LoadAsync(api, service, ct);

        if (inspection.Failure is { } refused) return ScalewayServerAccess.ActionFor(refused);
        ScalewayServer server = inspection.Value;

        if (await _marks.IsSetAsync(server.Location.Id, ScalewayMark.Suspended, ct))
            return ScalewayServerAccess.Suspended();

        // Unlike Start and Stop, the settled requirement comes before the power check.
        ScalewayServerAccess.RequireSettled(server);
        // A stopped server cannot be rebooted, so this is a refusal rather than AlreadyDone.
        if (server.IsPoweredOff) return PanelActionResult.Refused(PanelRefusalReason.InstanceStopped);

        ScalewayResult result = await api.RebootAsync(server.Location, ct);
        if (result.Failure is null) _logger.LogInformation("Scaleway server of service {ServiceId} rebooted.", service.ServiceId);

        return ScalewayServerAccess.ActionFor(result, PanelActionResult.Done());
    }

    /// <summary>
    /// Suspends the service: stamps the suspension mark and powers the instance
    /// off. Already-stopped is done, not an error.
    /// </summary>
    public async Task<PanelActionResult> SuspendAsync(IScalewayApi api,
        PanelService service,
        CancellationToken ct)
    {
        ScalewayResult<ScalewayServer> inspection = await ScalewayServerAccess.LoadAsync(api, service, ct);

        if (inspection.Failure is { } refused) return ScalewayServerAccess.ActionFor(refused);
        ScalewayServer server = inspection.Value;
        ScalewayServerAccess.RequireSettled(server);

        // Records whether either step did any work, which selects Done or AlreadyDone; for
        // example, a mark already set and a server already stopped gives AlreadyDone.
        bool changed = false;

        if (!await _marks.IsSetAsync(server.Location.Id, ScalewayMark.Suspended, ct))
        {
            // The mark is written before the power-off, so if the power-off fails the mark stays
            // set, Start and Reboot stay refused, and a retry only repeats the power-off.
            await _marks.SetAsync(server.Location.Id, ScalewayMark.Suspended, true, ct);
            changed = true;
        }

        // Any state other than running is left alone, so only a running server gets a power-off
        // call.
        if (server.IsRunning)
        {
            if ((await api.PowerOffAsync(server.Location, ct)).Failure is { } stop)
                return ScalewayServerAccess.ActionFor(stop);
            changed = true;
        }

        if (changed) _logger.LogInformation("Scaleway server of service {ServiceId} suspended.", service.ServiceId);
        return changed ? PanelActionResult.Done() : PanelActionResult.AlreadyDone();
    }

    /// <summary>Lifts a suspension. The instance stays as it is.</summary>
    public async Task<PanelActionResult> UnsuspendAsync(IScalewayApi api,
        PanelService service,
        CancellationToken ct)
    {
        ScalewayResult<ScalewayServer> inspection = await ScalewayServerAccess.LoadAsync(api, service, ct);

        if (inspection.Failure is { } refused) return ScalewayServerAccess.ActionFor(refused);
        ScalewayServer server = inspection.Value;

        // Unsuspend skips RequireSettled and reads only the mark, so it works whatever the
        // server's power state.
        if (!await _marks.IsSetAsync(server.Location.Id, ScalewayMark.Suspended, ct))
            return PanelActionResult.AlreadyDone();

        // Only the mark is cleared; a server stopped by Suspend stays off until StartAsync is
        // called.
        await _marks.SetAsync(server.Location.Id, ScalewayMark.Suspended, false, ct);
        _logger.LogInformation("Scaleway server of service {ServiceId} unsuspended.", service.ServiceId);

        return PanelActionResult.Done();
    }
}
