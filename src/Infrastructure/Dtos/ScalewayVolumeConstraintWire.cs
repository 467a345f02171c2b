using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

/// <summary>The size range one volume class accepts.</summary>
[SuppressMessage("Major Code Smell", "S2094:Remove this empty class", Justification = "DTO convention: Scaleway payload types stay empty marker records (AGENTS.md).")]
internal sealed record ScalewayVolumeConstraintWire(
    [property: JsonPropertyName("min_size")] long MinSize,
    [property: JsonPropertyName("max_size")] long MaxSize);
