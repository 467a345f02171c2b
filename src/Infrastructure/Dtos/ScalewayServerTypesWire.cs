/*
 * Reads a "servers" object whose string keys each map to one server type record.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Collections.Generic;
using System.Text.Json.Serialization;

internal sealed record ScalewayServerTypesWire(
    [property: JsonPropertyName("servers")] Dictionary<string, ScalewayServerTypeWire> Servers);
