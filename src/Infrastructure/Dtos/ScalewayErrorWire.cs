/*
 * Deserialization shape holding only the JSON "type" string; other fields are ignored.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record ScalewayErrorWire(
    [property: JsonPropertyName("type")] string Type);
