using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Serialized form of a standalone text label on a unit graphic.
/// </summary>
/// <param name="X">Local-drawing X in mm.</param>
/// <param name="Y">Local-drawing Y in mm.</param>
/// <param name="Text">Text content.</param>
/// <param name="Height">Text height in mm.</param>
public sealed record TextGraphicDto(
    [property: JsonPropertyName("x"), JsonPropertyOrder(1)] double X,
    [property: JsonPropertyName("y"), JsonPropertyOrder(2)] double Y,
    [property: JsonPropertyName("text"), JsonPropertyOrder(3)] string Text,
    [property: JsonPropertyName("height"), JsonPropertyOrder(4)] double Height) : GraphicDto;
