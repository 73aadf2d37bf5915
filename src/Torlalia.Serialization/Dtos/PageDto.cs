/*
 * Carries one page to and from JSON: its id, number, name, size, orientation, template id, grid
 * reference and the elements drawn on it. Each property has a fixed JSON name and a fixed output
 * position.
 */
using Torlalia.Core.Documents;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos
{
    /// <summary>
    /// Elements is typed as the PageElementDto base, so each entry is written with its "type" tag,
    /// and each must be one of the registered subtypes.
    /// </summary>
    public sealed record PageDto(
        [property: JsonPropertyName("id"), JsonPropertyOrder(1)]
        string Id,
        [property: JsonPropertyName("number"), JsonPropertyOrder(2)]
        int Number,
        [property: JsonPropertyName("name"), JsonPropertyOrder(3)]
        string Name,
        [property: JsonPropertyName("size"), JsonPropertyOrder(4)]
        PageSize Size,
        [property: JsonPropertyName("orientation"), JsonPropertyOrder(5)]
        PageOrientation Orientation,
        [property: JsonPropertyName("templateId"), JsonPropertyOrder(6)]
        string TemplateId,
        [property: JsonPropertyName("gridRef"), JsonPropertyOrder(7)]
        GridRefDto GridRef,
        [property: JsonPropertyName("elements"), JsonPropertyOrder(8)]
        IReadOnlyList<PageElementDto> Elements);
}
