using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application;

/// <summary>
/// Operations on an existing server: changing its commercial type and
/// requesting a root password change.
/// </summary>
internal sealed class ScalewayMaintenanceOperations
{
    private readonly ILogger _logger;
    private readonly IScalewayMarks _marks;

    public ScalewayMaintenanceOperations(ILogger logger, IScalewayMarks marks)
    {
        _logger = logger;
        _marks = marks;
    }

    /// <summary>
    /// A running server is stopped, its commercial type is replaced, and it is
    /// started again when it was running before. A failure after the
    /// compatibility check starts the server again before the refusal goes
    /// back, so a server stopped for a move is not left stopped; a failed
    /// compatibility check itself is answered at once.
    /// </summary>
    public async Task<PanelActionResult> ChangePlanAsync(
        IScalewayApi api, PanelChangePackageContext context, CancellationToken ct)
    {
        var loaded = await ScalewayServerAccess.LoadAsync(api, context.Service, ct);
        if (loaded.Failure is { } failure)
        {
            return ScalewayServerAccess.ActionFor(failure);
        }

        var server = loaded.Value;
        var location = server.Location;

        // A suspended server keeps its state exactly as it was, so any plan
        // change — even back to the plan it already has — is refused until it
        // is resumed.
        if (await _marks.IsSetAsync(location.Id, ScalewayMark.Suspended, ct))
        {
            return ScalewayServerAccess.Suspended();
        }

        var target = context.Package.Name;
        var onPlan = server.CommercialType == target;

        // A server stopped for a move is not stopped again; what is carried
        // over is its original state, so the answer to repeating the request
        // is the same whether or not the move has already reached Scaleway.
        var carryOver = await _marks.IsSetAsync(location.Id, ScalewayMark.WasRunning, ct);

        ScalewayServerAccess.RequireSettled(server);
        // On the target plan with a WasRunning mark means an earlier attempt changed the type but
        // did not finish the restart, so the change is skipped and only the restart below runs.
        if (onPlan && !carryOver)
        {
            return PanelActionResult.AlreadyDone();
        }

        if (!onPlan)
        {
            var compatible = await api.ListCompatibleTypesAsync(location, ct);
            if (compatible.Failure is { } compatibilityFailure)
            {
                return ScalewayServerAccess.ActionFor(compatibilityFailure);
            }

            // Ordinal comparison: the target must match a compatible type exactly, including case.
            if (!compatible.Value.Contains(target, StringComparer.Ordinal))
            {
                // The restore here matters only when an earlier attempt recorded the server as
                // running; otherwise the refusal comes back unchanged.
                return await RestoreThenAsync(api, location,
                    PanelActionResult.Refused(PanelRefusalReason.PackageNotFound), ct);
            }

            // The running state is recorded before the stop, so a repeated
            // attempt still starts the server again afterwards.
            if (server.IsRunning)
            {
                // The mark is written before the stop. If the process dies between the two, a
                // repeat still sees carryOver and starts the server again.
                await ScalewayRunningMark.SetAsync(_marks, location.Id, ct);

                var stopped = await api.PowerOffAsync(location, ct);
                if (stopped.Failure is { } shutdownFailure)
                {
                    return await RestoreThenAsync(api, location,
                        ScalewayServerAccess.ActionFor(shutdownFailure), ct);
                }
            }

            // The type is only changed after any stop, so a server that was running is never
            // changed while up.
            var replaced = await api.ChangeTypeAsync(location, target, ct);
            if (replaced.Failure is { } changeFailure)
            {
                return await RestoreThenAsync(api, location,
                    ScalewayServerAccess.ActionFor(changeFailure), ct);
            }
        }

        var restored = await ScalewayRunningMark.RestoreAsync(api, _marks, location, ct);
        if (restored is { } restoreFailure)
        {
            // The type has already changed here, so a repeat finds the server on the target plan
            // and does not change it again.
            return ScalewayServerAccess.ActionFor(restoreFailure);
        }

        _logger.LogInformation(
            "Scaleway server of service {ServiceId} moved to another plan.", context.Service.ServiceId);
        return PanelActionResult.Done();
    }

    /// <summary>
    /// A server has no password-changing action, so once the server has been
    /// loaded the request is reported as not supported.
    /// </summary>
    public async Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> ResetRootPasswordAsync(
        IScalewayApi api, PanelService service, CancellationToken ct)
    {
        // A failed load is reported in its own terms; NotSupported is returned only for a server
        // that exists.
        var loaded = await ScalewayServerAccess.LoadAsync(api, service, ct);
        return loaded.Failure is { } failure
            ? ScalewayServerAccess.ValueFor<VirtualServerRootPassword>(failure)
            : ValueResult<VirtualServerRootPassword, PanelRefusalReason>.NotSupported();
    }

    /// <summary>
    /// Starts the server again when the move recorded it as running, then
    /// gives the answer; a failed restart is reported instead of the answer.
    /// </summary>
    private async Task<PanelActionResult> RestoreThenAsync(
        IScalewayApi api, ScalewayServerRef location, PanelActionResult answer, CancellationToken ct)
    {
        var restored = await ScalewayRunningMark.RestoreAsync(api, _marks, location, ct);
        return restored is { } failure ? ScalewayServerAccess.ActionFor(failure) : answer;
    }
}
