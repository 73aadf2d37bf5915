/*
 * Holds a PLC address pattern in JSON: a key, a name, a pattern string and an optional number
 * step.
 */
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos
{
    /// <summary>
    /// When numberStep is absent, NumberStep is null.
    /// </summary>
    public sealed record PlcAddressPatternDto(
        [property: JsonPropertyName("key"), JsonPropertyOrder(1)]
        string Key,
        [property: JsonPropertyName("name"), JsonPropertyOrder(2)]
        string Name,
        [property: JsonPropertyName("pattern"), JsonPropertyOrder(3)]
        string Pattern,
        [property: JsonPropertyName("numberStep"), JsonPropertyOrder(4)]
        int? NumberStep = null);
}
