using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>DTO for the on-disk rectangle graphic shape.</summary>
/// <param name="X">X coordinate.</param>
/// <param name="Y">Y coordinate.</param>
/// <param name="W">Width.</param>
/// <param name="H">Height.</param>
/// <param name="Weight">Stroke weight.</param>
/// <param name="Style">Stroke-style name, or null.</param>
/// <param name="Fill">Fill flag, or null.</param>
public sealed record RectGraphicDto(
    [property: JsonPropertyName("x"), JsonPropertyOrder(1)] double X,
    [property: JsonPropertyName("y"), JsonPropertyOrder(2)] double Y,
    [property: JsonPropertyName("w"), JsonPropertyOrder(3)] double W,
    [property: JsonPropertyName("h"), JsonPropertyOrder(4)] double H,
    [property: JsonPropertyName("weight"), JsonPropertyOrder(5)] double Weight,
    [property: JsonPropertyName("style"), JsonPropertyOrder(9)] string? Style = null,
    [property: JsonPropertyName("fill"), JsonPropertyOrder(10)] bool? Fill = null
) : GraphicDto;
