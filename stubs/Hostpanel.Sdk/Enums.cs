// Stand-in for the hosting panel's plug-in SDK (Hostpanel.Sdk), which no registry serves: the
// enums with the values the plug-in names.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>How an operation ended.</summary>
public enum PanelOperationOutcome
{
    Done,
    AlreadyDone,
    Refused,
    NotSupported,
    Unsettled,
}

/// <summary>Why an operation was refused.</summary>
public enum PanelRefusalReason
{
    NotSupported,
    InvalidName,
    PackageNotFound,
    OperatingSystemUnavailable,
    ProvisioningUnavailable,
    ProviderRejected,
    CapacityReached,
    InstanceNotFound,
    InstanceStopped,
    ServiceSuspended,
}

/// <summary>What a connection test found.</summary>
public enum PanelConnectionOutcome
{
    Connected,
    InvalidCredentials,
    Unavailable,
}

/// <summary>A virtual server's power state as the panel shows it.</summary>
public enum VirtualServerPowerState
{
    Running,
    Off,
    Suspended,
}
