/*
 * Base of every element a page can hold. In JSON a "type" property picks one of six registered
 * record types.
 */
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos
{
    /// <summary>
    /// Reading an unlisted "type" value throws instead of falling back, and so does writing a
    /// subtype that is not registered here.
    /// </summary>
    [JsonPolymorphic(
        TypeDiscriminatorPropertyName = "type",
        IgnoreUnrecognizedTypeDiscriminators = false,
        UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization)]
    [JsonDerivedType(typeof(SymbolInstanceDto), "symbolInstance")]
    [JsonDerivedType(typeof(WireDto), "wire")]
    [JsonDerivedType(typeof(JunctionDto), "junction")]
    [JsonDerivedType(typeof(TextElementDto), "text")]
    [JsonDerivedType(typeof(PageLinkArrowDto), "pageLinkArrow")]
    [JsonDerivedType(typeof(LocationOutlineDto), "locationOutline")]
    public abstract record PageElementDto(
        [property: JsonPropertyName("id"), JsonPropertyOrder(1)]
        string Id);
}
