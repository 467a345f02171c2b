using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application;

/// <summary>
/// The operations that only read: the catalogue, the connection, the project's servers and one
/// server's state. None of them changes anything on the platform or in the marks.
/// </summary>
internal sealed class ScalewayReadOperations(TimeProvider time, IScalewayMarks marks)
{
    private readonly TimeProvider _time = time;
    private readonly IScalewayMarks _marks = marks;

    /// <summary>The zone's available images, each under its display name.</summary>
    public Task<ValueResult<IReadOnlyList<VirtualServerImage>, PanelRefusalReason>> ListImagesAsync(
        IScalewayApi api, string? zone, CancellationToken ct) =>
        CatalogueAsync(zone, valid => api.ListImagesAsync(valid, ct),
            image => new VirtualServerImage(image.Id, image.DisplayName));

    /// <summary>The zone's plans on offer.</summary>
    public Task<ValueResult<IReadOnlyList<VirtualServerPlan>, PanelRefusalReason>> ListPlansAsync(
        IScalewayApi api, string? zone, CancellationToken ct) =>
        CatalogueAsync(zone, valid => api.ListPlansAsync(valid, ct), plan => plan.ToVirtualServerPlan());

    /// <summary>
    /// Succeeds when the project's servers can be read in the zone. A refused key is invalid
    /// credentials; a zone that is not one, or any other refusal, leaves the platform unavailable.
    /// </summary>
    public async Task<PanelConnectionTestResult> TestConnectionAsync(
        IScalewayApi api, string? zone, CancellationToken ct)
    {
        if (!ScalewayZones.IsValid(zone))
        {
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unavailable);
        }

        var servers = await api.ListServersAsync(zone, null, ct);
        return servers.Failure switch
        {
            null => PanelConnectionTestResult.Succeeded(),
            ScalewayFailure.AccessDenied => PanelConnectionTestResult.Failed(PanelConnectionOutcome.InvalidCredentials),
            _ => PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unavailable),
        };
    }

    /// <summary>One page of the project's servers, each with its reference, name and power state.</summary>
    public async Task<PanelAccountListResult> ListServersAsync(
        IScalewayApi api, string? zone, string? cursor, CancellationToken ct)
    {
        if (!ScalewayZones.IsValid(zone))
        {
            return PanelAccountListResult.Refused(PanelRefusalReason.ProvisioningUnavailable);
        }

        var page = await api.ListServersAsync(zone, cursor, ct);
        if (page.Failure is { } failure)
        {
            return PanelAccountListResult.Refused(ScalewayErrors.ToRefusal(failure));
        }

        var accounts = new List<PanelAccount>();
        foreach (var server in page.Value.Items)
        {
            accounts.Add(new PanelAccount(server.Reference, server.Name, await PowerStateOfAsync(server, ct)));
        }

        return PanelAccountListResult.Listed(accounts, page.Value.NextCursor);
    }

    /// <summary>The service's server's power state, and when it was read.</summary>
    public async Task<ValueResult<VirtualServerUsage, PanelRefusalReason>> UsageAsync(
        IScalewayApi api, PanelService service, CancellationToken ct)
    {
        var loaded = await ScalewayServerAccess.LoadAsync(api, service, ct);
        if (loaded.Failure is { } failure)
        {
            return ScalewayServerAccess.ValueFor<VirtualServerUsage>(failure);
        }

        return ValueResult<VirtualServerUsage, PanelRefusalReason>.Done(
            new VirtualServerUsage(await PowerStateOfAsync(loaded.Value, ct), _time.GetUtcNow()));
    }

    /// <summary>
    /// The platform port has no console call, so once the server has been loaded the request is
    /// reported as not supported; a failed load is reported in its own terms.
    /// </summary>
    public async Task<ValueResult<VirtualServerConsole, PanelRefusalReason>> ConsoleAsync(
        IScalewayApi api, PanelService service, CancellationToken ct)
    {
        var loaded = await ScalewayServerAccess.LoadAsync(api, service, ct);
        return loaded.Failure is { } failure
            ? ScalewayServerAccess.ValueFor<VirtualServerConsole>(failure)
            : ValueResult<VirtualServerConsole, PanelRefusalReason>.NotSupported();
    }

    private async Task<VirtualServerPowerState?> PowerStateOfAsync(ScalewayServer server, CancellationToken ct) =>
        server.PowerStateWhen(await _marks.IsSetAsync(server.Location.Id, ScalewayMark.Suspended, ct));

    /// <summary>
    /// One of the zone's catalogues in the panel's terms. A zone that is missing or not a zone is
    /// refused as unavailable, as a create refuses it.
    /// </summary>
    private static async Task<ValueResult<IReadOnlyList<TPanel>, PanelRefusalReason>> CatalogueAsync<TScaleway, TPanel>(
        string? zone,
        Func<string, Task<ScalewayResult<IReadOnlyList<TScaleway>>>> read,
        Func<TScaleway, TPanel> toPanel)
        where TScaleway : class
    {
        if (!ScalewayZones.IsValid(zone))
        {
            return ValueResult<IReadOnlyList<TPanel>, PanelRefusalReason>.Refused(PanelRefusalReason.ProvisioningUnavailable);
        }

        var items = await read(zone);
        return items.Failure is { } failure
            ? ValueResult<IReadOnlyList<TPanel>, PanelRefusalReason>.Refused(ScalewayErrors.ToRefusal(failure))
            : ValueResult<IReadOnlyList<TPanel>, PanelRefusalReason>.Done(items.Value.Select(toPanel).ToList());
    }
}
