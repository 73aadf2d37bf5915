using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// One row of the project's wire table, its fields in the order of the domain WireType.
/// </summary>
public sealed record WireTypeDto(
    [property: JsonPropertyName("id"), JsonPropertyOrder(1)] string Id,
    [property: JsonPropertyName("name"), JsonPropertyOrder(2)] string Name,
    [property: JsonPropertyName("colourHex"), JsonPropertyOrder(3)] string ColourHex,
    [property: JsonPropertyName("colourName"), JsonPropertyOrder(4)] string ColourName,
    [property: JsonPropertyName("defaultCsaMm2"), JsonPropertyOrder(5)] double DefaultCsaMm2,
    [property: JsonPropertyName("weightMm"), JsonPropertyOrder(6)] double WeightMm,
    [property: JsonPropertyName("lineStyle"), JsonPropertyOrder(7)] string LineStyle,
    [property: JsonPropertyName("numberPrefix"), JsonPropertyOrder(8)] string NumberPrefix,
    [property: JsonPropertyName("liveWhenIsolated"), JsonPropertyOrder(9)] bool LiveWhenIsolated
);
