using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain
{
    /// <summary>
    /// Scaleway's server state words and the mapping from them into
    /// <see cref="ScalewayServerState" />.
    /// </summary>
    public static class ScalewayServerStates
    {
        /// <summary>The server is up.</summary>
        public const string Running = "running";

        /// <summary>The server is off.</summary>
        public const string Stopped = "stopped";

        /// <summary>
        /// The server is off but still held in place.
        /// </summary>
        public const string StoppedInPlace = "stopped in place";

        /// <summary>The server is on its way up.</summary>
        public const string Starting = "starting";

        /// <summary>The server is on its way down.</summary>
        public const string Stopping = "stopping";

        /// <summary>
        /// The server is locked by Scaleway.
        /// </summary>
        public const string Locked = "locked";

        /// <summary>
        /// Maps the state word Scaleway returns into <see cref="ScalewayServerState" />, so a
        /// word this code was not written against becomes <see cref="ScalewayServerState.Unknown" />
        /// rather than a mistaken running or stopped.
        /// </summary>
        /// <param name="word">Scaleway's lowercase state word.</param>
        /// <returns>The matching state.</returns>
        public static ScalewayServerState Parse(string word) =>
            word switch
            {
                Running => ScalewayServerState.Running,
                Stopped => ScalewayServerState.Stopped,
                StoppedInPlace => ScalewayServerState.StoppedInPlace,
                Starting => ScalewayServerState.Starting,
                Stopping => ScalewayServerState.Stopping,
                Locked => ScalewayServerState.Locked,
                _ => ScalewayServerState.Unknown
            };
    }
}
