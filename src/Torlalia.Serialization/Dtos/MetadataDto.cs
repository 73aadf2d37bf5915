/*
 * Holds drawing metadata for JSON: title, job number, client, site, designer, status, creation
 * date and revisions, written in that order.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Created is a DateOnly and holds no time of day, unlike the manifest timestamps; Revisions is a
/// required read-only list of RevisionDto entries.
/// </summary>
public sealed record MetadataDto(
    [property: JsonPropertyName("title")]         [property: JsonPropertyOrder(1)] string Title,
    [property: JsonPropertyName("jobNumber")]     [property: JsonPropertyOrder(2)] string JobNumber,
    [property: JsonPropertyName("client")]        [property: JsonPropertyOrder(3)] string Client,
    [property: JsonPropertyName("site")]          [property: JsonPropertyOrder(4)] string Site,
    [property: JsonPropertyName("designer")]      [property: JsonPropertyOrder(5)] string Designer,
    [property: JsonPropertyName("drawingStatus")] [property: JsonPropertyOrder(6)] string DrawingStatus,
    [property: JsonPropertyName("created")]       [property: JsonPropertyOrder(7)] DateOnly Created,
    [property: JsonPropertyName("revisions")]     [property: JsonPropertyOrder(8)] IReadOnlyList<RevisionDto> Revisions
);
