using Renrelia.Hostpanel.Plugins.Scaleway.Domain;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

/// <summary>
/// One place for every request path.
/// </summary>
public static class ScalewayPaths
{
    /// <summary>The instance root.</summary>
    private const string InstanceRoot = "/instance/v1/zones/";

    /// <summary>The block root.</summary>
    private const string BlockRoot = "/block/v1/zones/";

    /// <summary>The absolute path of the zone's servers.</summary>
    /// <param name="zone">The zone.</param>
    /// <returns>The path.</returns>
    public static string Servers(string zone) => InstanceRoot + zone + "/servers";

    /// <summary>The absolute path of one server.</summary>
    /// <param name="server">The server.</param>
    /// <returns>The path.</returns>
    public static string Server(ScalewayServerRef server) => Servers(server.Zone) + "/" + server.Id;

    /// <summary>The action request for one server.</summary>
    /// <param name="server">The server.</param>
    /// <returns>The path.</returns>
    public static string ServerAction(ScalewayServerRef server) => Server(server) + "/action";

    /// <summary>The commercial types one server may change to.</summary>
    /// <param name="server">The server to be changed.</param>
    /// <returns>The path.</returns>
    public static string CompatibleTypes(ScalewayServerRef server) => Server(server) + "/compatible-types";

    /// <summary>The product catalogue path for the zone.</summary>
    /// <param name="zone">The zone.</param>
    /// <returns>The path.</returns>
    public static string ServerTypes(string zone) => InstanceRoot + zone + "/products/servers";

    /// <summary>The per-zone type availability path.</summary>
    /// <param name="zone">The zone.</param>
    /// <returns>The path.</returns>
    public static string ServerTypesAvailability(string zone) => ServerTypes(zone) + "/availability";

    /// <summary>The image path for the zone.</summary>
    /// <param name="zone">The zone.</param>
    /// <returns>The path.</returns>
    public static string Images(string zone) => InstanceRoot + zone + "/images";

    /// <summary>The path for one image.</summary>
    /// <param name="zone">The zone.</param>
    /// <param name="imageId">The image.</param>
    /// <returns>The path.</returns>
    public static string Image(string zone, string imageId) => Images(zone) + "/" + imageId;

    /// <summary>The Instance volume path.</summary>
    /// <param name="zone">The zone.</param>
    /// <param name="volumeId">The volume.</param>
    /// <returns>The path.</returns>
    public static string InstanceVolume(string zone, string volumeId) => InstanceRoot + zone + "/volumes/" + volumeId;

    /// <summary>The Block volume path.</summary>
    /// <param name="zone">The zone.</param>
    /// <param name="volumeId">The volume.</param>
    /// <returns>The path.</returns>
    public static string BlockVolume(string zone, string volumeId) => BlockRoot + zone + "/volumes/" + volumeId;
}
