/*
 * Carries a versioned symbol definition to and from JSON: identity and catalogue fields, search
 * keywords, a bounding rectangle, graphics, pins and attribute slots, plus a FunctionSlotKind
 * taken from the core device types.
 */
using System.Text.Json.Serialization;
using Torlalia.Core.Devices;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Record equality compares the list properties by reference, so two instances whose lists hold the
/// same items in separate list objects are not equal; JsonPropertyOrder writes keys in parameter
/// order.
/// </summary>
public sealed record SymbolDto(
    [property: JsonPropertyName("symbolId"), JsonPropertyOrder(1)] string SymbolId,
    [property: JsonPropertyName("version"), JsonPropertyOrder(2)] int Version,
    [property: JsonPropertyName("name"), JsonPropertyOrder(3)] string Name,
    [property: JsonPropertyName("category"), JsonPropertyOrder(4)] string Category,
    [property: JsonPropertyName("standard"), JsonPropertyOrder(5)] string Standard,
    [property: JsonPropertyName("defaultClassKey"), JsonPropertyOrder(6)] string DefaultClassKey,
    [property: JsonPropertyName("keywords"), JsonPropertyOrder(7)] IReadOnlyList<string> Keywords,
    [property: JsonPropertyName("bounds"), JsonPropertyOrder(8)] RectDto Bounds,
    [property: JsonPropertyName("graphics"), JsonPropertyOrder(9)] IReadOnlyList<GraphicDto> Graphics,
    [property: JsonPropertyName("pins"), JsonPropertyOrder(10)] IReadOnlyList<PinDto> Pins,
    [property: JsonPropertyName("attributeSlots"), JsonPropertyOrder(11)] IReadOnlyList<AttributeSlotDto> AttributeSlots,
    [property: JsonPropertyName("functionSlotKind"), JsonPropertyOrder(12)] FunctionSlotKind FunctionSlotKind
);
