/*
 * Declares immutable JSON records for Scaleway Instance API traffic: availability and
 * compatible-type responses that are read in, and create, action and type-change bodies that are
 * sent out. JsonPropertyName attributes fix each wire name, so renaming a C# property leaves the
 * JSON unchanged.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

/// <summary>Product availability per commercial type.</summary>
internal sealed record ScalewayAvailabilityListWire(
    [property: JsonPropertyName("servers")] Dictionary<string, ScalewayAvailabilityWire>? Servers);

/// <summary>
/// The availability value stays a nullable raw string, and nothing here restricts which values it
/// may hold.
/// </summary>
internal sealed record ScalewayAvailabilityWire(
    [property: JsonPropertyName("availability")] string? Availability);

/// <summary>Placement compatible with a volume set.</summary>
internal sealed record ScalewayCompatibleTypesWire(
    [property: JsonPropertyName("compatible_types")] List<string>? CompatibleTypes);

/// <summary>Create, start, and resize payloads.</summary>
internal sealed record ScalewayCreateServerWire(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("commercial_type")] string CommercialType,
    [property: JsonPropertyName("image")] string Image,
    [property: JsonPropertyName("project")] string Project,
    [property: JsonPropertyName("tags")] IReadOnlyList<string> Tags,
    [property: JsonPropertyName("dynamic_ip_required")] bool DynamicIpRequired);

/// <summary>
/// This one-field body names a server action, and the string is sent exactly as given.
/// </summary>
internal sealed record ScalewayActionWire([property: JsonPropertyName("action")] string Action);

/// <summary>
/// This body carries only the target commercial type, under the same key that the create payload
/// uses.
/// </summary>
internal sealed record ScalewayChangeTypeWire(
    [property: JsonPropertyName("commercial_type")] string CommercialType);
