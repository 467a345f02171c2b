/*
 * Reads a JSON object whose "servers" array becomes a list of server records.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Collections.Generic;
using System.Text.Json.Serialization;

internal sealed record ScalewayServerListWire(
    [property: JsonPropertyName("servers")] List<ScalewayServerWire> Servers);
