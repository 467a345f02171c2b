// Stand-in for the hosting panel's plug-in SDK (Hostpanel.Sdk), which no registry serves: the
// connection, the service and the contexts the panel hands each operation, and the action result.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Provisioning;

/// <summary>The server connection the operator set up in the panel.</summary>
public sealed record PanelServerConnection(string? Hostname, int? Port, bool UseSsl, string? ApiToken, string? AccountId);

/// <summary>The panel's service and the reference the plug-in gave it.</summary>
public sealed record PanelService(int ServiceId, string? ProvisioningRef);

/// <summary>A package, by the name the provider knows it under.</summary>
public sealed record PanelPackage(string Name);

/// <summary>An operation on one service.</summary>
public sealed record PanelAccountContext(PanelServerConnection Server, PanelService Service);

/// <summary>A suspension of one service.</summary>
public sealed record PanelSuspendContext(PanelServerConnection Server, PanelService Service);

/// <summary>A termination of one service.</summary>
public sealed record PanelTerminateContext(PanelServerConnection Server, PanelService Service);

/// <summary>A move of one service to another package.</summary>
public sealed record PanelChangePackageContext(PanelServerConnection Server, PanelService Service, PanelPackage Package);

/// <summary>A password change for one service.</summary>
public sealed record PanelChangePasswordContext(PanelServerConnection Server, PanelService Service);

/// <summary>A test of the connection.</summary>
public sealed record PanelTestConnectionContext(PanelServerConnection Server);

/// <summary>One page of the accounts on the connection.</summary>
public sealed record PanelListAccountsContext(PanelServerConnection Server, string? Cursor);

/// <summary>How an action ended, and why when it was refused.</summary>
public sealed record PanelActionResult(PanelOperationOutcome Outcome, PanelRefusalReason? Reason)
{
    public static PanelActionResult Done() => new(PanelOperationOutcome.Done, null);

    public static PanelActionResult AlreadyDone() => new(PanelOperationOutcome.AlreadyDone, null);

    public static PanelActionResult Refused(PanelRefusalReason reason) => new(PanelOperationOutcome.Refused, reason);
}
