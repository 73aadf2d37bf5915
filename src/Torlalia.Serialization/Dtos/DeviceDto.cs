using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// A device as it appears in a devices file. <paramref name="Attributes"/> carries named
/// device values as key/value pairs; configurable function slots are listed in
/// <paramref name="FunctionSlots"/>.
/// </summary>
public sealed record DeviceDto(
    [property: JsonPropertyName("id"), JsonPropertyOrder(1)] string Id,
    [property: JsonPropertyName("tag"), JsonPropertyOrder(2)] string Tag,
    [property: JsonPropertyName("classKey"), JsonPropertyOrder(3)] string ClassKey,
    [property: JsonPropertyName("description"), JsonPropertyOrder(4)] string Description,
    [property: JsonPropertyName("function"), JsonPropertyOrder(5)] string Function,
    [property: JsonPropertyName("location"), JsonPropertyOrder(6)] string Location,
    [property: JsonPropertyName("attributes"), JsonPropertyOrder(7)] IReadOnlyDictionary<string, string> Attributes,
    [property: JsonPropertyName("functionSlots"), JsonPropertyOrder(8)] IReadOnlyList<FunctionSlotDto> FunctionSlots);
