/*
 * Server type specs from JSON: CPU count, RAM, architecture, end-of-service flag and optional
 * volume constraints.
 */
namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;

using System.Text.Json.Serialization;

/// <summary>
/// Missing ncpus, ram or end_of_service keys become 0 or false.
/// </summary>
internal sealed record ScalewayServerTypeWire(
    [property: JsonPropertyName("ncpus")] int Ncpus,
    [property: JsonPropertyName("ram")] long Ram,
    [property: JsonPropertyName("arch")] string? Arch,
    [property: JsonPropertyName("end_of_service")] bool EndOfService,
    [property: JsonPropertyName("volumes_constraint")] ScalewayVolumeConstraintWire? VolumesConstraint);
