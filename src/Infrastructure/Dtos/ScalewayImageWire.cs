/*
 * Image record read from JSON with id, name, arch, state and a nested root volume.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Text.Json.Serialization;

/// <summary>
/// Every field is nullable, so keys missing from the JSON stay null.
/// </summary>
internal sealed record ScalewayImageWire(
    [property: JsonPropertyName("id")] string? Id,
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("arch")] string? Arch,
    [property: JsonPropertyName("state")] string? State,
    [property: JsonPropertyName("root_volume")] ScalewayServerVolumeWire? RootVolume);
