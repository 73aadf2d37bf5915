/*
 * Holds one arc shape as a positional record for System.Text.Json, giving each property a short
 * JSON name and a fixed write order.
 */
namespace Torlalia.Serialization.Dtos;

using System.Text.Json.Serialization;

/// <summary>
/// Style and Fill default to null, so callers may leave them out; their orders 9 and 10 place them
/// after the six required numbers.
/// </summary>
public sealed record ArcGraphicDto(
    [property: JsonPropertyName("cx"),
        JsonPropertyOrder(1)] double Cx,
    [property: JsonPropertyName("cy"),
        JsonPropertyOrder(2)] double Cy,
    [property: JsonPropertyName("r"),
        JsonPropertyOrder(3)] double R,
    [property: JsonPropertyName("startDeg"),
        JsonPropertyOrder(4)] double StartDeg,
    [property: JsonPropertyName("sweepDeg"),
        JsonPropertyOrder(5)] double SweepDeg,
    [property: JsonPropertyName("weight"),
        JsonPropertyOrder(6)] double Weight,
    [property: JsonPropertyName("style"),
        JsonPropertyOrder(9)] string? Style = null,
    [property: JsonPropertyName("fill"),
        JsonPropertyOrder(10)] bool? Fill = null
    ) : GraphicDto;
