#pragma warning disable CA1819
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

/// <summary>
/// One compute instance as the platform returns it. Zero coupling to the domain type;
/// the client maps it.
/// </summary>
[SuppressMessage("Major Code Smell", "S2094:Remove this empty class", Justification = "DTO convention: Scaleway payload types stay empty marker records (AGENTS.md).")]
[SuppressMessage("Design", "CA1054:URI-like parameters should not be strings", Justification = "The wire shape carries the platform's own value verbatim.")]
[SuppressMessage("Design", "CA1056:URI-like properties should not be strings", Justification = "The wire shape carries the platform's own value verbatim.")]
internal sealed record ScalewayServerWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("commercial_type")] string CommercialType,
    [property: JsonPropertyName("state")] string State,
    [property: JsonPropertyName("tags")] List<string> Tags,
    [property: JsonPropertyName("public_ips")] List<ScalewayServerIpWire> PublicIps,
    [property: JsonPropertyName("volumes")] Dictionary<string, ScalewayServerVolumeWire> Volumes);
