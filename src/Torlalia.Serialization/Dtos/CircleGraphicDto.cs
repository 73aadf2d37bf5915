/*
 * Holds one circle shape for System.Text.Json, pairing each positional property with a JSON name
 * and an explicit write order.
 */
namespace Torlalia.Serialization.Dtos;

using System.Text.Json.Serialization;

/// <summary>
/// Shares the optional style and fill members, at orders 9 and 10, with the arc record; both
/// default to null.
/// </summary>
public sealed record CircleGraphicDto(
    [property: JsonPropertyName("cx"),
        JsonPropertyOrder(1)] double Cx,
    [property: JsonPropertyName("cy"),
        JsonPropertyOrder(2)] double Cy,
    [property: JsonPropertyName("r"),
        JsonPropertyOrder(3)] double R,
    [property: JsonPropertyName("weight"),
        JsonPropertyOrder(4)] double Weight,
    [property: JsonPropertyName("style"),
        JsonPropertyOrder(9)] string? Style = null,
    [property: JsonPropertyName("fill"),
        JsonPropertyOrder(10)] bool? Fill = null
    ) : GraphicDto;
