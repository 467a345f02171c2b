using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;

/// <summary>Translates the validated Instance wire records into domain records. Infrastructure-internal; the application and the web client never see a wire record.</summary>
internal static class ScalewayWireMapper
{
    /// <summary>
    /// Only the first public address of each family that has a non-empty address is kept, and any
    /// further addresses are dropped.
    /// </summary>
    private const string Ipv4Family = "inet";
    private const string Ipv6Family = "inet6";
    private const string AvailableImage = "available";
    private const string Available = "available";
    private const string Scarce = "scarce";

    /// <summary>Maps the server DTO; a volume or address that violates a domain invariant is response drift.</summary>
    public static ScalewayServer ToServer(ScalewayServerWire wire, string zone)
    {
        // Any gap in identity or naming surfaces as an Unexpected failure instead of a partial
        // record.
        if (wire is null || !ScalewayIds.IsValid(wire.Id))
        {
            throw Unexpected("the server has no valid id");
        }

        if (string.IsNullOrEmpty(wire.Name) || string.IsNullOrEmpty(wire.CommercialType))
        {
            throw Unexpected("the server has no name or type");
        }

        // A missing address list leaves both addresses null.
        var ips = wire.PublicIps ?? [];
        return new ScalewayServer(
            new ScalewayServerRef(zone, wire.Id),
            wire.Name,
            wire.CommercialType,
            ScalewayServerStates.Parse(wire.State),
            wire.Tags ?? [],
            ips.FirstOrDefault(ip => ip.Family == Ipv4Family && !string.IsNullOrEmpty(ip.Address))?.Address,
            ips.FirstOrDefault(ip => ip.Family == Ipv6Family && !string.IsNullOrEmpty(ip.Address))?.Address,
            ToVolumes(wire.Volumes));
    }

    /// <summary>Maps an offer draft: an end of service, a type stocked nowhere, or an unusable feature set drops out silently.</summary>
    public static ScalewayPlan? ToPlan(
        string name, ScalewayServerTypeWire wire,
        IReadOnlyDictionary<string, string> capacity)
    {
        // A type missing from the capacity map counts as unstocked. Only "available" and "scarce"
        // keep it on offer.
        var stocked = capacity.TryGetValue(name, out var state) && state is Available or Scarce;
        if (wire.EndOfService || !stocked || string.IsNullOrEmpty(wire.Arch))
        {
            return null;
        }

        var constraint = wire.VolumesConstraint;
        // A zero, negative or missing ceiling means no limit. For example, MaxSize 0 yields null.
        long? volumeCeiling = constraint is null || constraint.MaxSize <= 0 ? null : constraint.MaxSize;
        return new ScalewayPlan(name, wire.Ncpus, wire.Ram, volumeCeiling, wire.Arch);
    }

    /// <summary>Maps one image; an unusable identity is response drift rather than a menu option.</summary>
    public static ScalewayImage ToImage(ScalewayImageWire wire)
    {
        if (wire is null || !ScalewayIds.IsValid(wire.Id) || string.IsNullOrEmpty(wire.Name))
        {
            throw Unexpected("the image has no valid id or name");
        }

        // A missing arch or root volume type becomes an empty string. Only the exact state
        // "available" marks the image usable.
        return new ScalewayImage(wire.Id, wire.Name, wire.Arch ?? string.Empty,
            wire.RootVolume?.VolumeType ?? string.Empty, wire.State == AvailableImage);
    }

    private static IReadOnlyList<ScalewayVolume>? ToVolumes(Dictionary<string, ScalewayServerVolumeWire>? volumes)
    {
        var built = new List<ScalewayVolume>();
        foreach (var entry in volumes ?? [])
        {
            // One unknown volume kind or invalid id makes the whole list null, so a partial volume
            // set is never returned. A missing dictionary yields an empty list, not null.
            if (ScalewayVolumes.KindOf(entry.Value.VolumeType) is not { } kind
                || !ScalewayIds.IsValid(entry.Value.Id))
            {
                return null;
            }

            built.Add(new ScalewayVolume(entry.Value.Id, kind));
        }

        return built;
    }

    private static ScalewayApiException Unexpected(string problem) => new(ScalewayApiFailureKind.Unexpected, problem);
}
