using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application;

/// <summary>
/// A virtual server's creation and removal: creating binds one server to
/// its service, removing deletes the exact server the service holds and
/// each of its volumes.
/// </summary>
internal sealed class ScalewayLifecycleOperations
{
    private readonly ILogger _logger;
    private readonly IScalewayMarks _marks;

    public ScalewayLifecycleOperations(ILogger logger, IScalewayMarks marks)
    {
        _logger = logger;
        _marks = marks;
    }

    /// <summary>
    /// Creates the service's server once. A server that already holds the
    /// name in the zone is looked at first: when its tags name this service it
    /// is an earlier attempt and is taken over rather than created again.
    /// Where no server holds the name, the catalogue is checked before
    /// anything is created. After a server is created the operation cannot be
    /// abandoned halfway: if it cannot be powered on it is deleted again
    /// before the refusal goes back.
    /// </summary>
    public async Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> CreateAsync(
        IScalewayApi api, VirtualServerCreateContext context, string? zone, CancellationToken ct)
    {
        if (!ScalewayNames.IsValid(context.Name))
        {
            return Refused(PanelRefusalReason.InvalidName);
        }

        if (string.IsNullOrWhiteSpace(context.Plan.Name))
        {
            return Refused(PanelRefusalReason.PackageNotFound);
        }

        if (!ScalewayIds.IsValid(context.ImageId))
        {
            return Refused(PanelRefusalReason.OperatingSystemUnavailable);
        }

        string? keyTag;
        // keyTag is assigned only when the key is non-blank, because of short-circuiting. A key
        // that cannot become a tag is refused the same way as a missing one.
        if (string.IsNullOrWhiteSpace(context.SshPublicKey)
            || (keyTag = ScalewayTags.ForAuthorizedKey(context.SshPublicKey)) is null)
        {
            return Refused(PanelRefusalReason.ProvisioningUnavailable);
        }

        if (zone is null || !ScalewayZones.IsValid(zone))
        {
            return Refused(PanelRefusalReason.ProvisioningUnavailable);
        }

        var holders = await api.FindServersByNameAsync(zone, context.Name, ct);
        if (holders.Failure is { } holderFailure)
        {
            return Refused(ScalewayErrors.ToRefusal(holderFailure));
        }

        if (holders.Value.Count > 0)
        {
            // A server taken over is not run through the catalogue check; only a brand-new server
            // is checked against plans and images.
            return await EarlierAttemptAsync(api, holders.Value, context.Service.ServiceId, ct);
        }

        var catalogue = await CheckCatalogueAsync(api, zone, context.Plan.Name, context.ImageId, ct);
        if (catalogue is not null)
        {
            return Refused(catalogue.Value);
        }

        var created = await api.CreateServerAsync(
            new ScalewayNewServer(zone, context.Name, context.Plan.Name, context.ImageId,
                context.Service.ServiceId, keyTag),
            ct);
        if (created.Failure is { } createFailure)
        {
            return Refused(ScalewayErrors.ToRefusal(createFailure));
        }

        // If power-on fails, the new server is removed so that no stopped server keeps holding the
        // name for a later attempt.
        var powered = await api.PowerOnAsync(created.Value.Location, ct);
        if (powered.Failure is { } powerFailure)
        {
            return await RefusedAfterCreateAsync(api, created.Value.Location, context.Service.ServiceId,
                powerFailure, ct);
        }

        _logger.LogInformation("Scaleway server created for service {ServiceId}.", context.Service.ServiceId);
        return ValueResult<VirtualServerInstance, PanelRefusalReason>.Done(Described(powered.Value));
    }

    /// <summary>
    /// Removes the service's server and the volumes Scaleway does not remove
    /// with it. A reference that is missing or unreadable is treated as
    /// already done.
    /// </summary>
    public async Task<PanelActionResult> TerminateAsync(
        IScalewayApi api, PanelService service, CancellationToken ct)
    {
        // No API call is made for a missing or unparsable reference.
        if (!ScalewayReferences.TryParse(service.ProvisioningRef, out var location))
        {
            return PanelActionResult.AlreadyDone();
        }

        return await DeleteServerWithVolumesAsync(api, location, service.ServiceId, ct);
    }

    /// <summary>
    /// Deletes the exact server and every additional volume, in that order,
    /// remembering the additional volumes before the delete is requested so
    /// that an attempt that stops halfway can be picked up by a later one.
    /// </summary>
    private async Task<PanelActionResult> DeleteServerWithVolumesAsync(
        IScalewayApi api, ScalewayServerRef location, int serviceId, CancellationToken ct)
    {
        var server = await api.GetServerAsync(location, ct);
        if (server.Failure is ScalewayFailure.NotFound)
        {
            // The server may already be gone after an earlier attempt that stopped between
            // deleting it and deleting its volumes, so the recorded volumes are still removed
            // here.
            await DeletePendingVolumesAsync(api, location, ct);
            return PanelActionResult.AlreadyDone();
        }

        if (server.Failure is { } failure)
        {
            return ScalewayServerAccess.ActionFor(failure);
        }

        var settled = server.Value;
        ScalewayServerAccess.RequireSettled(settled);

        // A null volume list means a volume of a type that cannot be deleted. Throwing before
        // anything is changed keeps the server from being removed while leaving disks behind.
        var volumes = settled.Volumes
            ?? throw new ScalewayApiException(ScalewayApiFailureKind.Unexpected,
                "the server has a volume of a type the plugin cannot delete");

        if (settled.IsRunning)
        {
            var stopped = await api.PowerOffAsync(location, ct);
            if (stopped.Failure is { } shutdownFailure)
            {
                return ScalewayServerAccess.ActionFor(shutdownFailure);
            }
        }

        // The volumes are recorded before the delete is requested. If this attempt stops after the
        // server is gone, a later attempt finds it NotFound and still removes them from this
        // record.
        await _marks.SetPendingVolumesAsync(location.Id, volumes, ct);
        var deleted = await api.DeleteServerAsync(location, ct);
        // NotFound counts as success, since the server was removed between the read and the
        // delete; the recorded volumes are still cleaned up.
        if (deleted.Failure is { } deleteFailure && deleteFailure is not ScalewayFailure.NotFound)
        {
            return PanelActionResult.Refused(ScalewayErrors.ToRefusal(deleteFailure));
        }

        await DeletePendingVolumesAsync(api, location, ct);
        _logger.LogInformation("Scaleway server of service {ServiceId} deleted.", serviceId);
        return PanelActionResult.Done();
    }

    /// <summary>
    /// Rebuilding is not offered: once the server has been loaded the request
    /// is reported as not supported.
    /// </summary>
    public async Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> RebuildAsync(
        IScalewayApi api, PanelService service, CancellationToken ct)
    {
        // Loading first means a missing or unreachable server is still reported as such rather
        // than as unsupported.
        var loaded = await ScalewayServerAccess.LoadAsync(api, service, ct);
        return loaded.Failure is { } failure
            ? ScalewayServerAccess.ValueFor<VirtualServerRootPassword>(failure)
            : ValueResult<VirtualServerRootPassword, PanelRefusalReason>.NotSupported();
    }

    /// <summary>
    /// A server already created for this service — including the copy left
    /// behind when an earlier attempt died after its create reached Scaleway —
    /// is taken over: it is started again when stopped and returned as it
    /// stands now, so a later attempt continues the same server instead of
    /// leaving it behind. A server holding the name for another service is
    /// refused. Should more than one belong to this service, the first is the
    /// one continued.
    /// </summary>
    private async Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> EarlierAttemptAsync(
        IScalewayApi api, IReadOnlyList<ScalewayServer> holders, int serviceId, CancellationToken ct)
    {
        var earlier = holders.FirstOrDefault(holder => ScalewayTags.IsOwnedBy(holder.Tags, serviceId));
        if (earlier is null)
        {
            // The name is held for another service. It is refused as a name clash and that server
            // is left untouched.
            return Refused(PanelRefusalReason.InvalidName);
        }

        ScalewayServerAccess.RequireSettled(earlier);
        if (earlier.IsRunning)
        {
            return ValueResult<VirtualServerInstance, PanelRefusalReason>.AlreadyDone(Described(earlier));
        }

        var powered = await api.PowerOnAsync(earlier.Location, ct);
        if (powered.Failure is { } powerFailure)
        {
            // A taken-over server that will not start is removed just like a freshly created one.
            return await RefusedAfterCreateAsync(api, earlier.Location, serviceId, powerFailure, ct);
        }

        return ValueResult<VirtualServerInstance, PanelRefusalReason>.AlreadyDone(Described(powered.Value));
    }

    /// <summary>
    /// Removes a server whose start failed, together with its volumes, then
    /// reports the refusal that caused it. A removal left unsettled ends the
    /// attempt with an exception instead.
    /// </summary>
    private async Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> RefusedAfterCreateAsync(
        IScalewayApi api, ScalewayServerRef location, int serviceId,
        ScalewayFailure failure, CancellationToken ct)
    {
        // The reason is taken from the start failure before the removal runs, so the removal's own
        // outcome is never the one reported.
        var reason = ScalewayErrors.ToRefusal(failure);
        var removed = await DeleteServerWithVolumesAsync(api, location, serviceId, ct);
        // Only an unsettled removal escapes as an exception; a Done, AlreadyDone or Refused
        // removal still returns the start refusal.
        if (removed.Outcome is PanelOperationOutcome.Unsettled)
        {
            throw new ScalewayApiException(ScalewayApiFailureKind.Unsettled,
                "the server that could not be powered on could not be removed");
        }

        return Refused(reason);
    }

    private static ValueResult<VirtualServerInstance, PanelRefusalReason> Refused(
        PanelRefusalReason reason) =>
        ValueResult<VirtualServerInstance, PanelRefusalReason>.Refused(reason);

    /// <summary>
    /// SshKeyOnly is always set because creation refuses any request without an SSH public key.
    /// </summary>
    private static VirtualServerInstance Described(ScalewayServer server) => new(
        server.Reference, server.Ipv4Address, server.Ipv6Address, PrivateIp: null)
    { SshKeyOnly = true };

    /// <summary>
    /// The returned reason is what must be reported when the plan or the
    /// system is missing, and null otherwise.
    /// </summary>
    private static async Task<PanelRefusalReason?> CheckCatalogueAsync(
        IScalewayApi api, string zone, string planName, string imageId, CancellationToken ct)
    {
        var plans = await api.ListPlansAsync(zone, ct);
        if (plans.Failure is { } failure)
        {
            return ScalewayErrors.ToRefusal(failure);
        }

        var plan = plans.Value.FirstOrDefault(candidate => candidate.Name == planName);
        if (plan is null)
        {
            return PanelRefusalReason.PackageNotFound;
        }

        var image = await api.GetImageAsync(zone, imageId, ct);
        if (image.Failure is { } imageFailure)
        {
            // A missing image is reported as an unavailable system rather than through the general
            // failure mapping.
            return imageFailure is ScalewayFailure.NotFound
                ? PanelRefusalReason.OperatingSystemUnavailable
                : ScalewayErrors.ToRefusal(imageFailure);
        }

        // The image must be available and built for the plan's architecture; an available image of
        // another architecture is still refused.
        return image.Value.IsAvailable && image.Value.Arch == plan.Arch
            ? null
            : PanelRefusalReason.OperatingSystemUnavailable;
    }

    /// <summary>
    /// Removes the volumes recorded for this server, then clears the record.
    /// One Scaleway does not report as existing is treated as removed. Any
    /// other refusal keeps the record and ends the attempt unsettled, so a
    /// later attempt can try again.
    /// </summary>
    private async Task DeletePendingVolumesAsync(
        IScalewayApi api, ScalewayServerRef location, CancellationToken ct)
    {
        foreach (var volume in await _marks.GetPendingVolumesAsync(location.Id, ct))
        {
            var deleted = await api.DeleteVolumeAsync(location.Zone, volume, ct);
            if (deleted.Failure is { } failure && failure is not ScalewayFailure.NotFound)
            {
                throw new ScalewayApiException(ScalewayApiFailureKind.Unsettled,
                    $"a volume of the deleted server was refused deletion ({failure})");
            }
        }

        // The record is cleared only after every volume is gone; a refused volume throws first, so
        // the record survives for the next attempt. An empty record is simply cleared.
        await _marks.ClearAsync(location.Id, ct);
    }
}
