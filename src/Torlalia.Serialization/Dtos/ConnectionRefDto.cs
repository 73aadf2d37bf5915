/*
 * Points at an element by id and, optionally, at one of its pins; PinId defaults to null.
 */
namespace Torlalia.Serialization.Dtos;

using System.Text.Json.Serialization;

public sealed record ConnectionRefDto(
    [property: JsonPropertyName("elementId"),
        JsonPropertyOrder(1)] string ElementId,
    [property: JsonPropertyName("pinId"),
        JsonPropertyOrder(2)] string? PinId = null
    );
