using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>DTO for the on-disk polyline graphic shape.</summary>
/// <param name="Points">Ordered vertices of the polyline.</param>
/// <param name="Weight">Stroke weight.</param>
/// <param name="Style">Stroke-style name, or null.</param>
/// <param name="Fill">Fill flag, or null.</param>
public sealed record PolylineGraphicDto(
    [property: JsonPropertyName("points"), JsonPropertyOrder(1)] IReadOnlyList<PointDto> Points,
    [property: JsonPropertyName("weight"), JsonPropertyOrder(2)] double Weight,
    [property: JsonPropertyName("style"), JsonPropertyOrder(9)] string? Style = null,
    [property: JsonPropertyName("fill"), JsonPropertyOrder(10)] bool? Fill = null
) : GraphicDto;
