namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

/// <summary>The kinds of volume a server can carry, as the provider names them.</summary>
public enum ScalewayVolumeKind
{
    /// <summary>
    /// Local disk attached to the server itself. Has no id of its own and no bearing on a
    /// delete — it leaves with the server.
    /// </summary>
    Instance = 1,

    /// <summary>
    /// Remote storage that outlives the server. Must be deleted as a volume once its server is
    /// gone, or it keeps billing.
    /// </summary>
    Block = 2
}
