/*
 * Adapts the panel's virtual-server provisioning calls to Scaleway Instances operations. The
 * constructor wraps the plugin store in one mark store and hands that same instance to four
 * operation helpers, grouped as power, lifecycle, maintenance and reads. Each public method passes
 * the server connection, a fallback result and a lambda to OnProjectAsync. That method resolves an
 * endpoint, builds a fresh API client and runs the lambda against it. The configured zone is read
 * inside those lambdas, so it is only looked up once an endpoint exists.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application;

/// <summary>
/// Scaleway Instances implementation of the guaranteed provisioning profile. Every
/// fallible operation is dispatched through <see cref="OnProjectAsync{TResult}"/>,
/// so a server without project credentials yields the same automation outcome as
/// any other per-operation failure rather than a distinct exception.
/// </summary>
public sealed class ScalewayProvisioningProvider : ProvisioningProviderBase, IVirtualServerListPlugin
{
    /// <summary>Stable registry key matching the manifest <c>id</c>.</summary>
    public const string PluginId = "scaleway";

    /// <summary>
    /// Source of HTTP clients; a new one is taken for every dispatched operation rather than held
    /// here.
    /// </summary>
    private readonly IPanelTransport _transport;
    /// <summary>
    /// Shared clock passed to both the read helper and every API client, so tests using the
    /// internal constructor control time in both.
    /// </summary>
    private readonly TimeProvider _time;
    /// <summary>
    /// Start, stop, reboot, suspend and unsuspend all route through this helper, using only the
    /// account's service.
    /// </summary>
    private readonly ScalewayPowerOperations _power;
    private readonly ScalewayLifecycleOperations _lifecycle;
    private readonly ScalewayMaintenanceOperations _maintenance;
    private readonly ScalewayReadOperations _reads;

    /// <summary>Initializes the provider against the real clock.</summary>
    public ScalewayProvisioningProvider(
        IConfiguration configuration,
        ILogger<ScalewayProvisioningProvider> logger,
        IPanelTransport transport,
        global::Hostpanel.Sdk.Plugins.Store.IPluginStore store)
        : this(configuration, logger, transport, store, TimeProvider.System)
    {
    }

    /// <summary>Initializes the provider with an injectable clock.</summary>
    internal ScalewayProvisioningProvider(
        IConfiguration configuration,
        ILogger<ScalewayProvisioningProvider> logger,
        IPanelTransport transport,
        global::Hostpanel.Sdk.Plugins.Store.IPluginStore store,
        TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        _transport = transport;
        _time = time;
        // A single mark store instance is given to all four helpers below, so they share one view
        // of the plugin store.
        var marks = new ScalewayMarkStore(store);
        _power = new ScalewayPowerOperations(logger, marks);
        _lifecycle = new ScalewayLifecycleOperations(logger, marks);
        _maintenance = new ScalewayMaintenanceOperations(logger, marks);
        // Only the read helper receives the clock; the other three helpers get the logger instead.
        _reads = new ScalewayReadOperations(time, marks);
    }

    /// <inheritdoc/>
    public Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> CreateServerAsync(VirtualServerCreateContext context, CancellationToken ct)
    {
        // Creation passes the whole create context plus the configured zone, unlike most
        // operations, which pass only the service.
        return OnProjectAsync(context.Server, Denied<VirtualServerInstance>(),
            api => _lifecycle.CreateAsync(api, context, ConfiguredZone(), ct));
    }

    /// <inheritdoc/>
    public Task<PanelActionResult> StartServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, DeniedAction(), api => _power.StartAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<PanelActionResult> StopServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, DeniedAction(), api => _power.StopAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<PanelActionResult> RebootServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, DeniedAction(), api => _power.RebootAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<PanelActionResult> SuspendServerAsync(PanelSuspendContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, DeniedAction(), api => _power.SuspendAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<PanelActionResult> UnsuspendServerAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, DeniedAction(), api => _power.UnsuspendAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<PanelActionResult> TerminateServerAsync(PanelTerminateContext context, CancellationToken ct)
    {
        // Termination belongs to the lifecycle helper rather than the power helper.
        return OnProjectAsync(context.Server, DeniedAction(), api => _lifecycle.TerminateAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> RebuildServerAsync(VirtualServerRebuildContext context, CancellationToken ct)
    {
        // Rebuild yields a root password value, so its fallback is a refused value result rather
        // than an action refusal.
        return OnProjectAsync(context.Server, Denied<VirtualServerRootPassword>(),
            api => _lifecycle.RebuildAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<PanelActionResult> ChangePlanAsync(PanelChangePackageContext context, CancellationToken ct)
    {
        // Plan changes hand over the full change-package context, not just the service.
        return OnProjectAsync(context.Server, DeniedAction(), api => _maintenance.ChangePlanAsync(api, context, ct));
    }

    /// <inheritdoc/>
    public Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> ResetRootPasswordAsync(PanelChangePasswordContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, Denied<VirtualServerRootPassword>(),
            api => _maintenance.ResetRootPasswordAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<ValueResult<VirtualServerConsole, PanelRefusalReason>> CreateConsoleSessionAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, Denied<VirtualServerConsole>(), api => _reads.ConsoleAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<ValueResult<VirtualServerUsage, PanelRefusalReason>> GetServerUsageAsync(PanelAccountContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, Denied<VirtualServerUsage>(), api => _reads.UsageAsync(api, context.Service, ct));
    }

    /// <inheritdoc/>
    public Task<ValueResult<IReadOnlyList<VirtualServerImage>, PanelRefusalReason>> ListImagesAsync(VirtualServerCatalogContext context, CancellationToken ct)
    {
        // Catalog listings are scoped by the configured zone rather than by any existing service.
        return OnProjectAsync(context.Server, Denied<IReadOnlyList<VirtualServerImage>>(),
            api => _reads.ListImagesAsync(api, ConfiguredZone(), ct));
    }

    /// <inheritdoc/>
    public Task<ValueResult<IReadOnlyList<VirtualServerPlan>, PanelRefusalReason>> ListPlansAsync(VirtualServerCatalogContext context, CancellationToken ct)
    {
        return OnProjectAsync(context.Server, Denied<IReadOnlyList<VirtualServerPlan>>(),
            api => _reads.ListPlansAsync(api, ConfiguredZone(), ct));
    }

    /// <inheritdoc/>
    public Task<PanelConnectionTestResult> TestServerConnectionAsync(PanelTestConnectionContext context, CancellationToken ct)
    {
        // When no endpoint can be resolved, this fallback reports InvalidCredentials, unlike every
        // other fallback here, which reports NotSupported.
        return OnProjectAsync(context.Server, PanelConnectionTestResult.Failed(PanelConnectionOutcome.InvalidCredentials),
            api => _reads.TestConnectionAsync(api, ConfiguredZone(), ct));
    }

    /// <inheritdoc/>
    public Task<PanelAccountListResult> ListServersAsync(PanelListAccountsContext context, CancellationToken ct)
    {
        // The caller's cursor is forwarded unchanged, so paging state lives with the panel, not
        // with this provider.
        return OnProjectAsync(context.Server, PanelAccountListResult.Refused(PanelRefusalReason.NotSupported),
            api => _reads.ListServersAsync(api, ConfiguredZone(), context.Cursor, ct));
    }

    private static PanelActionResult DeniedAction()
    {
        // Used as the fallback for every action-style operation when OnProjectAsync finds no
        // usable endpoint.
        return PanelActionResult.Refused(PanelRefusalReason.NotSupported);
    }

    /// <summary>
    /// The class constraint matches the value types used here, which include list interfaces as
    /// well as classes.
    /// </summary>
    private static ValueResult<T, PanelRefusalReason> Denied<T>()
        where T : class
    {
        return ValueResult<T, PanelRefusalReason>.Refused(PanelRefusalReason.NotSupported);
    }

    private string? ConfiguredZone()
    {
        // Trims on each call, so surrounding whitespace in configuration never reaches the API. A
        // missing key stays null, but a whitespace-only value becomes an empty string.
        return GetConfig(ScalewayConfigKeys.Zone)?.Trim();
    }

    /// <summary>
    /// The fallback is built eagerly by every caller, even when an endpoint is found and the
    /// fallback is discarded.
    /// </summary>
    private Task<TResult> OnProjectAsync<TResult>(
        PanelServerConnection server,
        TResult unusable,
        System.Func<IScalewayApi, Task<TResult>> run)
    {
        // A null endpoint is the only case treated as unusable; nothing else about the connection
        // is checked here.
        var endpoint = ScalewayEndpoint.TryCreate(server);
        if (endpoint is null)
        {
            // Short-circuits before the lambda runs, so no client is created and the zone is never
            // read.
            return Task.FromResult(unusable);
        }

        // A new client is built per operation from the transport, endpoint, clock, base logger and
        // default limits, so no connection state carries over between calls.
        var api = new ScalewayApiClient(_transport.CreateClient(), endpoint, _time, Logger, ScalewayLimits.Default);
        // The lambda's task is returned directly without awaiting, so its outcome passes unchanged
        // to the caller.
        return run(api);
    }
}
