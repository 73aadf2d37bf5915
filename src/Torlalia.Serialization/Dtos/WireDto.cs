using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Serialized form of a wire on a page.
/// </summary>
/// <param name="Id">Element identifier.</param>
/// <param name="Vertices">Ordered vertices describing the polyline path.</param>
/// <param name="Style">Style overrides for this wire.</param>
/// <param name="StartRef">Optional start reference to a symbol pin (null if free-hanging).</param>
/// <param name="EndRef">Optional end reference to a symbol pin (null if free-hanging).</param>
/// <param name="WireNumber">Manual wire-number override (null for auto-generated).</param>
/// <param name="WireNumberOffset">Offset for the wire-number label relative to the wire path.</param>
public sealed record WireDto(
    string Id,
    [property: JsonPropertyName("vertices"), JsonPropertyOrder(2)] IReadOnlyList<PointDto> Vertices,
    [property: JsonPropertyName("style"), JsonPropertyOrder(3)] WireStyleDto Style,
    [property: JsonPropertyName("startRef"), JsonPropertyOrder(4)] ConnectionRefDto StartRef = null,
    [property: JsonPropertyName("endRef"), JsonPropertyOrder(5)] ConnectionRefDto EndRef = null,
    [property: JsonPropertyName("wireNumber"), JsonPropertyOrder(6)] string WireNumber = null,
    [property: JsonPropertyName("wireNumberOffset"), JsonPropertyOrder(7)] PointDto WireNumberOffset = null) : PageElementDto(Id);
