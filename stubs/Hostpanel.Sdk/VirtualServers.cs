// Stand-in for the hosting panel's plug-in SDK (Hostpanel.Sdk), which no registry serves: the
// virtual-server plug-in contract, its contexts and its value records.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;

namespace Hostpanel.Sdk.Plugins.VirtualServers;

/// <summary>A plan the panel sells: its name and what it gives.</summary>
public sealed record VirtualServerPlan(string Name, int CpuCores, long MemoryBytes, long? LocalDiskBytes);

/// <summary>An image a server can be built from.</summary>
public sealed record VirtualServerImage(string Id, string Name);

/// <summary>A server as the panel keeps it: the reference and the addresses.</summary>
public sealed record VirtualServerInstance(string Reference, string? Ipv4Address, string? Ipv6Address, string? PrivateIp)
{
    /// <summary>Whether only an SSH key logs in.</summary>
    public bool SshKeyOnly { get; init; }
}

/// <summary>A server's usage: its power state and when it was read.</summary>
public sealed record VirtualServerUsage(VirtualServerPowerState? PowerState, DateTimeOffset ReadAt);

/// <summary>A new root password.</summary>
public sealed record VirtualServerRootPassword(string Password);

/// <summary>A console session's address.</summary>
public sealed record VirtualServerConsole(Uri Address);

/// <summary>A new server for a service.</summary>
public sealed record VirtualServerCreateContext(
    PanelServerConnection Server, PanelService Service, string Name, VirtualServerPlan Plan, string ImageId, string? SshPublicKey);

/// <summary>A rebuild of one service's server.</summary>
public sealed record VirtualServerRebuildContext(PanelServerConnection Server, PanelService Service);

/// <summary>A read of the connection's catalogue.</summary>
public sealed record VirtualServerCatalogContext(PanelServerConnection Server);

/// <summary>How the panel calls a virtual-server plug-in that can also list its servers.</summary>
public interface IVirtualServerListPlugin
{
    /// <summary>Creates the service's server.</summary>
    Task<ValueResult<VirtualServerInstance, PanelRefusalReason>> CreateServerAsync(VirtualServerCreateContext context, CancellationToken ct);

    /// <summary>Powers the server on.</summary>
    Task<PanelActionResult> StartServerAsync(PanelAccountContext context, CancellationToken ct);

    /// <summary>Powers the server off.</summary>
    Task<PanelActionResult> StopServerAsync(PanelAccountContext context, CancellationToken ct);

    /// <summary>Reboots the server.</summary>
    Task<PanelActionResult> RebootServerAsync(PanelAccountContext context, CancellationToken ct);

    /// <summary>Suspends the service.</summary>
    Task<PanelActionResult> SuspendServerAsync(PanelSuspendContext context, CancellationToken ct);

    /// <summary>Lifts the suspension.</summary>
    Task<PanelActionResult> UnsuspendServerAsync(PanelAccountContext context, CancellationToken ct);

    /// <summary>Removes the server.</summary>
    Task<PanelActionResult> TerminateServerAsync(PanelTerminateContext context, CancellationToken ct);

    /// <summary>Rebuilds the server.</summary>
    Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> RebuildServerAsync(VirtualServerRebuildContext context, CancellationToken ct);

    /// <summary>Moves the server to another plan.</summary>
    Task<PanelActionResult> ChangePlanAsync(PanelChangePackageContext context, CancellationToken ct);

    /// <summary>Sets a new root password.</summary>
    Task<ValueResult<VirtualServerRootPassword, PanelRefusalReason>> ResetRootPasswordAsync(PanelChangePasswordContext context, CancellationToken ct);

    /// <summary>Opens a console session.</summary>
    Task<ValueResult<VirtualServerConsole, PanelRefusalReason>> CreateConsoleSessionAsync(PanelAccountContext context, CancellationToken ct);

    /// <summary>Reads the server's usage.</summary>
    Task<ValueResult<VirtualServerUsage, PanelRefusalReason>> GetServerUsageAsync(PanelAccountContext context, CancellationToken ct);

    /// <summary>Lists the images.</summary>
    Task<ValueResult<IReadOnlyList<VirtualServerImage>, PanelRefusalReason>> ListImagesAsync(VirtualServerCatalogContext context, CancellationToken ct);

    /// <summary>Lists the plans.</summary>
    Task<ValueResult<IReadOnlyList<VirtualServerPlan>, PanelRefusalReason>> ListPlansAsync(VirtualServerCatalogContext context, CancellationToken ct);

    /// <summary>Tests the connection.</summary>
    Task<PanelConnectionTestResult> TestServerConnectionAsync(PanelTestConnectionContext context, CancellationToken ct);

    /// <summary>Lists one page of the servers on the connection.</summary>
    Task<PanelAccountListResult> ListServersAsync(PanelListAccountsContext context, CancellationToken ct);
}
