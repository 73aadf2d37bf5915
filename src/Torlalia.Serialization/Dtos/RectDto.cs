using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// DTO for the on-disk rectangle shape, stored as (x, y, w, h).
/// </summary>
/// <param name="X">X coordinate.</param>
/// <param name="Y">Y coordinate.</param>
/// <param name="W">Width.</param>
/// <param name="H">Height.</param>
public sealed record RectDto(
    [property: JsonPropertyName("x"), JsonPropertyOrder(1)] double X,
    [property: JsonPropertyName("y"), JsonPropertyOrder(2)] double Y,
    [property: JsonPropertyName("w"), JsonPropertyOrder(3)] double W,
    [property: JsonPropertyName("h"), JsonPropertyOrder(4)] double H
);
