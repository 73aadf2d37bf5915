/*
 * Records one line segment from (x1, y1) to (x2, y2) with a weight and an optional style for JSON,
 * writing the keys in that order.
 */
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Style may be left out of the constructor and is then null.
/// </summary>
public sealed record LineGraphicDto(
    [property: JsonPropertyName("x1")]     [property: JsonPropertyOrder(1)] double X1,
    [property: JsonPropertyName("y1")]     [property: JsonPropertyOrder(2)] double Y1,
    [property: JsonPropertyName("x2")]     [property: JsonPropertyOrder(3)] double X2,
    [property: JsonPropertyName("y2")]     [property: JsonPropertyOrder(4)] double Y2,
    [property: JsonPropertyName("weight")] [property: JsonPropertyOrder(5)] double Weight,
    [property: JsonPropertyName("style")]  [property: JsonPropertyOrder(6)] string? Style = null
) : GraphicDto;
