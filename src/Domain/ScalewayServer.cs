using System.Collections.Generic;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain
{
    /// <summary>
    /// A server read from one specific zone. The <see cref="Reference" /> is the handle
    /// hostpanel keeps for the instance.
    /// </summary>
    /// <param name="Location">The zone and identifier the server was found under.</param>
    /// <param name="Name">The server's name.</param>
    /// <param name="CommercialType">The commercial type, the unit Scaleway bills by.</param>
    /// <param name="State">The server's state, as Scaleway reports it.</param>
    /// <param name="Tags">Every tag on the server, hostpanel's service link among them.</param>
    /// <param name="Ipv4Address">The public IPv4 address, or null while there is none.</param>
    /// <param name="Ipv6Address">The public IPv6 address, or null while there is none.</param>
    /// <param name="Volumes">The server's volumes.</param>
    public sealed record ScalewayServer(
        ScalewayServerRef Location,
        string Name,
        string CommercialType,
        ScalewayServerState State,
        IReadOnlyList<string> Tags,
        string? Ipv4Address,
        string? Ipv6Address,
        IReadOnlyList<ScalewayVolume> Volumes
    )
    {
        /// <summary>
        /// The reference that points back at this exact server.
        /// </summary>
        public string Reference => ScalewayReferences.Format(Location);

        /// <summary>
        /// <see langword="true" /> when Scaleway reports the server running.
        /// </summary>
        public bool IsRunning => State == ScalewayServerState.Running;

        /// <summary>
        /// <see langword="true" /> when Scaleway reports the server stopped, in either of
        /// its stopped states.
        /// </summary>
        public bool IsPoweredOff =>
            State is ScalewayServerState.Stopped or ScalewayServerState.StoppedInPlace;

        /// <summary>
        /// <see langword="true" /> when the server is either running or stopped, rather than
        /// in a transition, locked or in an unknown state.
        /// </summary>
        public bool IsSettled => IsRunning || IsPoweredOff;

        /// <summary>
        /// The power state to report, given whether the order is suspended, which
        /// overrides the server's own state.
        /// </summary>
        /// <param name="suspended">
        /// <see langword="true" /> when the order is suspended.
        /// </param>
        /// <returns>The power state, or <see langword="null" /> when the server is not settled.</returns>
        public VirtualServerPowerState? PowerStateWhen(bool suspended) =>
            suspended ? VirtualServerPowerState.Suspended
                : State switch
                {
                    ScalewayServerState.Running => VirtualServerPowerState.Running,
                    ScalewayServerState.Stopped or ScalewayServerState.StoppedInPlace =>
                        VirtualServerPowerState.Off,
                    _ => null
                };
    }
}
