using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Serialized form of a text annotation on a page.
/// </summary>
/// <param name="Id">Element identifier.</param>
/// <param name="At">Anchor position.</param>
/// <param name="Text">Text content (supports multi-line with newlines).</param>
/// <param name="HeightMm">Text height in millimetres.</param>
/// <param name="Rotation">Rotation in degrees (0, 90, 180, 270).</param>
public sealed record TextElementDto(
    string Id,
    [property: JsonPropertyName("at"), JsonPropertyOrder(2)] PointDto At,
    [property: JsonPropertyName("text"), JsonPropertyOrder(3)] string Text,
    [property: JsonPropertyName("heightMm"), JsonPropertyOrder(4)] double HeightMm,
    [property: JsonPropertyName("rotation"), JsonPropertyOrder(5)] int Rotation) : PageElementDto(Id);
