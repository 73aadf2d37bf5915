/*
 * Describes a keyed slot with a position, a height and a TextAnchor, serialized with fixed JSON
 * names and order.
 */
namespace Torlalia.Serialization.Dtos;

using System.Text.Json.Serialization;

using Torlalia.Core.Symbols;

/// <summary>
/// All five values are required positional parameters, and unlike the graphic records it has no
/// base type.
/// </summary>
public sealed record AttributeSlotDto(
    [property: JsonPropertyName("key"),
        JsonPropertyOrder(1)] string Key,
    [property: JsonPropertyName("x"),
        JsonPropertyOrder(2)] double X,
    [property: JsonPropertyName("y"),
        JsonPropertyOrder(3)] double Y,
    [property: JsonPropertyName("height"),
        JsonPropertyOrder(4)] double Height,
    [property: JsonPropertyName("anchor"),
        JsonPropertyOrder(5)] TextAnchor Anchor
    );
