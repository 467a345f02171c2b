namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

/// <summary>
/// What the plugin remembers about a server that Scaleway does not record. Each is set and
/// removed as the panel's state moves; none is an indexed provider field, so the plugin keeps
/// them itself and forgets a server's when it is gone.
/// </summary>
public enum ScalewayMark
{
    /// <summary>
    /// The panel turned this server off because its account is suspended. Lets suspension find a
    /// server it has already turned off, and unsuspension leave the default on instead.
    /// </summary>
    Suspended = 1,

    /// <summary>
    /// The panel stopped this server to execute an operation that required it to be stopped.
    /// Records that a server which was running on our own initiative may be started again once
    /// the operation is over. Distinct from <see cref="Suspended"/>.
    /// </summary>
    WasRunning = 2
}
