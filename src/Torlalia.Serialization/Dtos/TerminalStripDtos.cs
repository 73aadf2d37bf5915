/*
 * Defines the serialized form of a terminal strip: a strip record with its id, tag and optional
 * location, plus an ordered list of terminal records.
 */
using System.Text.Json.Serialization;
using Torlalia.Core.Devices;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// Order values 1 to 7 follow the parameter order, so the JSON matches the declaration. BlockId and
/// JumperToNextLevel default to null when omitted.
/// </summary>
public sealed record TerminalDto(
    [property: JsonPropertyName("id")]              [property: JsonPropertyOrder(1)] string         Id,
    [property: JsonPropertyName("number")]          [property: JsonPropertyOrder(2)] string         Number,
    [property: JsonPropertyName("kind")]            [property: JsonPropertyOrder(3)] TerminalKind   Kind,
    [property: JsonPropertyName("csaMm2")]          [property: JsonPropertyOrder(4)] double         CsaMm2,
    [property: JsonPropertyName("jumperToNext")]    [property: JsonPropertyOrder(5)] bool           JumperToNext,
    [property: JsonPropertyName("blockId")]         [property: JsonPropertyOrder(6)] string?        BlockId = null,
    [property: JsonPropertyName("jumperToNextLevel")] [property: JsonPropertyOrder(7)] bool?        JumperToNextLevel = null);

/// <summary>
/// Location is nullable but has no default, so every caller must pass it, even as null. Terminals
/// is written as a JSON array in list order.
/// </summary>
public sealed record TerminalStripDto(
    [property: JsonPropertyName("id")]        [property: JsonPropertyOrder(1)] string                 Id,
    [property: JsonPropertyName("tag")]       [property: JsonPropertyOrder(2)] string                 Tag,
    [property: JsonPropertyName("location")]  [property: JsonPropertyOrder(3)] string?                Location,
    [property: JsonPropertyName("terminals")][property: JsonPropertyOrder(4)] IReadOnlyList<TerminalDto> Terminals);
