#pragma warning disable CA1819
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

/// <summary>
/// One compute instance as the platform returns it. Zero coupling to the domain type;
/// the client maps it.
/// </summary>
internal sealed record ScalewayServerWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("commercial_type")] string CommercialType,
    [property: JsonPropertyName("state")] string State,
    [property: JsonPropertyName("tags")] List<string> Tags,
    [property: JsonPropertyName("public_ips")] List<ScalewayServerIpWire> PublicIps,
    [property: JsonPropertyName("volumes")] Dictionary<string, ScalewayServerVolumeWire> Volumes);
