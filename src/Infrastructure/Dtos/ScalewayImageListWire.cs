/*
 * Reads a JSON object whose "images" array becomes a list of image records.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Collections.Generic;
using System.Text.Json.Serialization;

internal sealed record ScalewayImageListWire(
    [property: JsonPropertyName("images")] List<ScalewayImageWire> Images);
