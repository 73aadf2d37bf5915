/*
 * A page element holding a point, a direction and a link group id, read and written under the
 * "pageLinkArrow" type tag.
 */
using Torlalia.Core.Documents;
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos
{
    /// <summary>
    /// Id is handed to the base record's constructor.
    /// </summary>
    public sealed record PageLinkArrowDto(
        [property: JsonPropertyName("id"), JsonPropertyOrder(1)]
        string Id,
        [property: JsonPropertyName("at"), JsonPropertyOrder(2)]
        PointDto At,
        [property: JsonPropertyName("direction"), JsonPropertyOrder(3)]
        LinkDirection Direction,
        [property: JsonPropertyName("linkGroupId"), JsonPropertyOrder(4)]
        string LinkGroupId) : PageElementDto(Id);
}
