// Stand-in for the hosting panel's plug-in SDK (Hostpanel.Sdk), which no registry serves: the
// results that carry a value.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Results;

/// <summary>How an operation with a value ended: the value, or why there is none.</summary>
public sealed record ValueResult<T, TReason>(PanelOperationOutcome Outcome, T? Value, TReason? Reason)
    where TReason : struct, Enum
{
    public static ValueResult<T, TReason> Done(T value) => new(PanelOperationOutcome.Done, value, null);

    public static ValueResult<T, TReason> AlreadyDone(T value) => new(PanelOperationOutcome.AlreadyDone, value, null);

    public static ValueResult<T, TReason> Refused(TReason reason) => new(PanelOperationOutcome.Refused, default, reason);

    public static ValueResult<T, TReason> NotSupported() => new(PanelOperationOutcome.NotSupported, default, null);
}

/// <summary>What a connection test found.</summary>
public sealed record PanelConnectionTestResult(PanelConnectionOutcome Outcome)
{
    public static PanelConnectionTestResult Succeeded() => new(PanelConnectionOutcome.Connected);

    public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) => new(outcome);
}

/// <summary>One account on the connection: the reference the panel keeps, its name and power state.</summary>
public sealed record PanelAccount(string Reference, string Name, VirtualServerPowerState? PowerState);

/// <summary>One page of accounts and the cursor of the next, or why there is none.</summary>
public sealed record PanelAccountListResult(
    PanelOperationOutcome Outcome, IReadOnlyList<PanelAccount> Accounts, string? NextCursor, PanelRefusalReason? Reason)
{
    public static PanelAccountListResult Listed(IReadOnlyList<PanelAccount> accounts, string? nextCursor) =>
        new(PanelOperationOutcome.Done, accounts, nextCursor, null);

    public static PanelAccountListResult Refused(PanelRefusalReason reason) =>
        new(PanelOperationOutcome.Refused, [], null, reason);
}
