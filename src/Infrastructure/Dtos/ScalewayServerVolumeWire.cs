using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

/// <summary>One attached volume as the platform returns it.</summary>
[SuppressMessage("Major Code Smell", "S2094:Remove this empty class", Justification = "DTO convention: Scaleway payload types stay empty marker records (AGENTS.md).")]
internal sealed record ScalewayServerVolumeWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("volume_type")] string VolumeType);
