using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>DTO for the on-disk point shape.</summary>
/// <param name="X">Horizontal coordinate.</param>
/// <param name="Y">Vertical coordinate.</param>
public sealed record PointDto(
    [property: JsonPropertyName("x"), JsonPropertyOrder(1)] double X,
    [property: JsonPropertyName("y"), JsonPropertyOrder(2)] double Y
);
