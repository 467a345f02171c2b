using System;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The keys under which this plugin keeps the marks it records about a server.
/// </summary>
public static class ScalewayMarkKeys
{
    /// <summary>The part of a mark's key that tells it apart from the options beside it.</summary>
    public const string Prefix = "server:";

    /// <summary>The value a set mark holds.</summary>
    public const string SetValue = "1";

    /// <summary>The part of a mark's key that says it is about a suspension.</summary>
    private const string SuspendedWord = "suspended";

    /// <summary>The part of a mark's key that says the server was running when it was suspended.</summary>
    private const string WasRunningWord = "was-running";

    /// <summary>The part of a key that says it is about a server's additional volumes.</summary>
    private const string VolumesWord = "volumes";

    /// <summary>The mark's key for one server.</summary>
    public static string For(string serverId, ScalewayMark mark) => Prefix + serverId + ":" + Word(mark);

    /// <summary>The key for one server's additional volumes.</summary>
    public static string ForVolumes(string serverId) => Prefix + serverId + ":" + VolumesWord;

    /// <summary>The part of a mark's key each mark is kept under.</summary>
    private static string Word(ScalewayMark mark)
    {
        // Unknown mark values, such as an integer cast to the enum, throw here rather than build a
        // key. For example, For("s1", ScalewayMark.Suspended) gives "server:s1:suspended".
        return mark switch
        {
            ScalewayMark.Suspended => SuspendedWord,
            ScalewayMark.WasRunning => WasRunningWord,
            _ => throw new InvalidOperationException("The mark is a value this code does not handle."),
        };
    }
}
