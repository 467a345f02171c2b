using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

/// <summary>One attached volume as the platform returns it.</summary>
internal sealed record ScalewayServerVolumeWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("volume_type")] string VolumeType);
