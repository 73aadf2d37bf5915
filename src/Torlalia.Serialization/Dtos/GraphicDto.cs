using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>One entry in the <c>graphics</c> array. The <c>p</c> property is the type
/// discriminator: <c>"line"</c>, <c>"rect"</c>, <c>"circle"</c>, <c>"arc"</c>, <c>"polyline"</c> or <c>"text"</c>.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "p",
    IgnoreUnrecognizedTypeDiscriminators = false,
    UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization)]
[JsonDerivedType(typeof(LineGraphicDto), "line")]
[JsonDerivedType(typeof(RectGraphicDto), "rect")]
[JsonDerivedType(typeof(CircleGraphicDto), "circle")]
[JsonDerivedType(typeof(ArcGraphicDto), "arc")]
[JsonDerivedType(typeof(PolylineGraphicDto), "polyline")]
[JsonDerivedType(typeof(TextGraphicDto), "text")]
public abstract record GraphicDto;
