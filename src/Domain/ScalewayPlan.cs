using Hostpanel.Sdk.Plugins.VirtualServers;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// One sellable kind of server, translated out of the node's own record
/// of it. The product gets the picture without the shape the wire has, and
/// the code that draws the page does not need to know what the node called
/// its own field or how it counted.
/// </summary>
public sealed record ScalewayPlan(
    string Name,
    int CpuCores,
    long MemoryBytes,
    long? LocalDiskBytes,
    string Arch)
{
    /// <summary>This kind of server in the picture the panel keeps, so it can be stored on a product.</summary>
    public VirtualServerPlan ToVirtualServerPlan() =>
        new VirtualServerPlan(Name, CpuCores, MemoryBytes, LocalDiskBytes);
}
