/*
 * Wrapper for JSON whose image object sits under an "image" key.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record ScalewayImageEnvelopeWire(
    [property: JsonPropertyName("image")] ScalewayImageWire Image);
