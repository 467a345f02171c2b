namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

/// <summary>
/// The API operation vocabulary, one name per endpoint the module touches.
/// </summary>
public static class ScalewayOperations
{
    /// <summary>One server.</summary>
    public const string GetServer = "get server";

    /// <summary>Servers by exact name within a zone.</summary>
    public const string FindServers = "find servers";

    /// <summary>One page of a zone's servers.</summary>
    public const string ListServers = "list servers";

    /// <summary>A zone's commercial types.</summary>
    public const string ListServerTypes = "list server types";

    /// <summary>Which commercial types a zone currently has capacity for.</summary>
    public const string ListAvailability = "list availability";

    /// <summary>A zone's images, public and private.</summary>
    public const string ListImages = "list images";

    /// <summary>One image, public or private.</summary>
    public const string GetImage = "get image";

    /// <summary>The types a server may be resized to in place.</summary>
    public const string ListCompatibleTypes = "list compatible types";

    /// <summary>Create a server.</summary>
    public const string CreateServer = "create server";

    /// <summary>Power on.</summary>
    public const string PowerOn = "power on";

    /// <summary>Power off.</summary>
    public const string PowerOff = "power off";

    /// <summary>Reboot.</summary>
    public const string Reboot = "reboot";

    /// <summary>Change the commercial type.</summary>
    public const string ChangeType = "change type";

    /// <summary>Delete the server and its root volume.</summary>
    public const string DeleteServer = "delete server";

    /// <summary>Delete a block volume released by the server delete.</summary>
    public const string DeleteVolume = "delete volume";
}
