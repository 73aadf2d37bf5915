/*
 * Describes a named location outline with bounds for JSON.
 */
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Id goes to the base constructor and has no JSON attributes here, so the order numbers in this
/// record start at 2.
/// </summary>
public sealed record LocationOutlineDto(
    string Id,
    [property: JsonPropertyName("bounds")]     [property: JsonPropertyOrder(2)] RectDto Bounds,
    [property: JsonPropertyName("name")]       [property: JsonPropertyOrder(3)] string Name,
    [property: JsonPropertyName("nameOffset")] [property: JsonPropertyOrder(4)] PointDto? NameOffset = null
) : PageElementDto(Id);
