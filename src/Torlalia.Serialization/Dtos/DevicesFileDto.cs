using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>The root shape of a devices file.</summary>
public sealed record DevicesFileDto(
    [property: JsonPropertyName("devices"), JsonPropertyOrder(1)] IReadOnlyList<DeviceDto> Devices,
    [property: JsonPropertyName("terminalStrips"), JsonPropertyOrder(2)] IReadOnlyList<TerminalStripDto> TerminalStrips,
    [property: JsonPropertyName("plugs"), JsonPropertyOrder(3)] IReadOnlyList<PlugDto>? Plugs = null);
