namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

/// <summary>
/// The states the plugin acts on, reduced from the provider's own. The finer states are
/// transitions on the way to one of these and carry nothing the panel needs to know.
/// </summary>
public enum ScalewayServerState
{
    /// <summary>The provider reported a state the contract does not list.</summary>
    Unknown = 1,

    /// <summary>Running.</summary>
    Running = 2,

    /// <summary>Powered off, its volume released.</summary>
    Stopped = 3,

    /// <summary>
    /// Powered off with its volume retained.
    /// </summary>
    StoppedInPlace = 4,

    /// <summary>Restarting, transient.</summary>
    Starting = 5,

    /// <summary>Powering off, transient.</summary>
    Stopping = 6,

    /// <summary>Cannot be changed until it is unlocked.</summary>
    Locked = 7
}
