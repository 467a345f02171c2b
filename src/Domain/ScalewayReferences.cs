using System;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The one format a Scaleway server's reference is written in, shared by
/// everything that writes one and everything that reads one. A reference
/// is the zone and the identifier joined by one slash: a server is not
/// reachable from the public API without its zone, so the two travel
/// together and neither half means anything alone.
/// </summary>
public static class ScalewayReferences
{
    /// <summary>The character between a reference's two halves.</summary>
    private const char Separator = '/';

    /// <summary>Reads a reference, recognising only one with a valid zone and identifier.</summary>
    public static bool TryParse(string? reference, out ScalewayServerRef server)
    {
        // The out value is always assigned, and it holds empty halves whenever the reference is
        // refused.
        server = new ScalewayServerRef(string.Empty, string.Empty);
        // A null reference gives null halves, which the pattern below refuses.
        var halves = reference?.Split(Separator);
        // Only exactly two halves pass. A second slash gives three halves and is refused.
        if (halves is not [var zone, var id] || !ScalewayZones.IsValid(zone) || !ScalewayIds.IsValid(id))
        {
            return false;
        }

        server = new ScalewayServerRef(zone, id);
        return true;
    }

    /// <summary>This server's reference, which <see cref="TryParse"/> reads back.</summary>
    public static string Format(ScalewayServerRef server) => server.Zone + Separator + server.Id;
}
