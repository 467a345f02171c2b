/*
 * Wrapper for JSON whose server object sits under a "server" key.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record ScalewayServerEnvelopeWire(
    [property: JsonPropertyName("server")] ScalewayServerWire Server);
