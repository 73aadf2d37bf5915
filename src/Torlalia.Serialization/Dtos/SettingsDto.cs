/*
 * Carries project settings to and from JSON: grid size, cross-reference format, the default wire
 * type id, and lists of wire types, device classes and PLC address patterns.
 */
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Because PlcAddressPatterns defaults to null, JSON with no "plcAddressPatterns" key still
/// deserializes, and the list is then null rather than empty.
/// </summary>
public sealed record SettingsDto(
    [property: JsonPropertyName("baseGridMm"), JsonPropertyOrder(1)] double BaseGridMm,
    [property: JsonPropertyName("crossRefFormat"), JsonPropertyOrder(2)] string CrossRefFormat,
    [property: JsonPropertyName("defaultWireTypeId"), JsonPropertyOrder(3)] string DefaultWireTypeId,
    [property: JsonPropertyName("wireTypes"), JsonPropertyOrder(4)] IReadOnlyList<WireTypeDto> WireTypes,
    [property: JsonPropertyName("deviceClasses"), JsonPropertyOrder(5)] IReadOnlyList<DeviceClassDto> DeviceClasses,
    [property: JsonPropertyName("plcAddressPatterns"), JsonPropertyOrder(6)] IReadOnlyList<PlcAddressPatternDto>? PlcAddressPatterns = null
);
