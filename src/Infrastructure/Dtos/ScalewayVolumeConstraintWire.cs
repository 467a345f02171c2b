using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

/// <summary>The size range one volume class accepts.</summary>
internal sealed record ScalewayVolumeConstraintWire(
    [property: JsonPropertyName("min_size")] long MinSize,
    [property: JsonPropertyName("max_size")] long MaxSize);
