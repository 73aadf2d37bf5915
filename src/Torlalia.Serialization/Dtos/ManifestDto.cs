/*
 * Holds manifest data for JSON: format and minimum reader version numbers, app version, created
 * and modified times and page count, written in that order.
 */
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Created and Modified are DateTimeOffset values, so each keeps its UTC offset in JSON.
/// </summary>
public sealed record ManifestDto(
    [property: JsonPropertyName("formatVersion")]   [property: JsonPropertyOrder(1)] int FormatVersion,
    [property: JsonPropertyName("minReaderVersion")][property: JsonPropertyOrder(2)] int MinReaderVersion,
    [property: JsonPropertyName("appVersion")]      [property: JsonPropertyOrder(3)] string AppVersion,
    [property: JsonPropertyName("created")]         [property: JsonPropertyOrder(4)] DateTimeOffset Created,
    [property: JsonPropertyName("modified")]        [property: JsonPropertyOrder(5)] DateTimeOffset Modified,
    [property: JsonPropertyName("pageCount")]       [property: JsonPropertyOrder(6)] int PageCount
);
