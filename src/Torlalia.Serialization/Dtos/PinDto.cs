/*
 * Describes one symbol pin in JSON: an id, a label, an X and Y position, a direction, and an
 * optional label offset.
 */
using Torlalia.Core.Symbols;
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos
{
    /// <summary>
    /// LabelDx and LabelDy are optional, so a pin without them reads back with null offsets rather
    /// than zero.
    /// </summary>
    public sealed record PinDto(
        [property: JsonPropertyName("id"), JsonPropertyOrder(1)]
        string Id,
        [property: JsonPropertyName("label"), JsonPropertyOrder(2)]
        string Label,
        [property: JsonPropertyName("x"), JsonPropertyOrder(3)]
        double X,
        [property: JsonPropertyName("y"), JsonPropertyOrder(4)]
        double Y,
        [property: JsonPropertyName("dir"), JsonPropertyOrder(5)]
        PinDirection Dir,
        [property: JsonPropertyName("labelDx"), JsonPropertyOrder(6)]
        double? LabelDx = null,
        [property: JsonPropertyName("labelDy"), JsonPropertyOrder(7)]
        double? LabelDy = null);
}
