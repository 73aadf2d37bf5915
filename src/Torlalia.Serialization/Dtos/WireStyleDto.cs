using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Style overrides for an individual wire.
/// </summary>
/// <param name="WireTypeId">The wire type definition ID.</param>
/// <param name="CsaMm2Override">Optional CSA override in mm².</param>
/// <param name="ColourHexOverride">Optional colour override as hex string.</param>
/// <param name="WeightMmOverride">Optional line weight override in millimetres.</param>
/// <param name="LineStyleOverride">Optional line style override name.</param>
public sealed record WireStyleDto(
    [property: JsonPropertyName("wireTypeId"), JsonPropertyOrder(1)] string WireTypeId,
    [property: JsonPropertyName("csaMm2Override"), JsonPropertyOrder(2)] double? CsaMm2Override = null,
    [property: JsonPropertyName("colourHexOverride"), JsonPropertyOrder(3)] string? ColourHexOverride = null,
    [property: JsonPropertyName("weightMmOverride"), JsonPropertyOrder(4)] double? WeightMmOverride = null,
    [property: JsonPropertyName("lineStyleOverride"), JsonPropertyOrder(5)] string? LineStyleOverride = null);
