/*
 * One IP entry: address and family strings, each null when the JSON omits it.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record ScalewayServerIpWire(
    [property: JsonPropertyName("address")] string? Address,
    [property: JsonPropertyName("family")] string? Family);
