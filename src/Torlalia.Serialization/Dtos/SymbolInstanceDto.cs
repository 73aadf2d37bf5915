/*
 * Describes one placed symbol on a page as an immutable positional record for System.Text.Json,
 * with an explicit JSON name and order on every property except Id. The first six values must
 * always be passed. The later ones are optional and stay null when a caller leaves them out.
 */
using System.Text.Json.Serialization;
using Torlalia.Core.Devices;

namespace Torlalia.Serialization.Dtos;

/// <summary>
/// JsonPropertyOrder, not parameter position, sets the order in which properties are written.
/// attributeOverrides has order 8, so it comes after deviceId (6) and functionSlotId (7) and before
/// stripId (9). Id carries no attribute here and is passed on to the PageElementDto constructor.
/// </summary>
public sealed record SymbolInstanceDto(
    string                                  Id,
    [property: JsonPropertyName("symbolDefId")]      [property: JsonPropertyOrder(2)] string                     SymbolDefId,
    [property: JsonPropertyName("at")]               [property: JsonPropertyOrder(3)] PointDto                   At,
    [property: JsonPropertyName("rotation")]         [property: JsonPropertyOrder(4)] int                        Rotation,
    [property: JsonPropertyName("mirrorX")]          [property: JsonPropertyOrder(5)] bool                       MirrorX,
    [property: JsonPropertyName("attributeOverrides")][property: JsonPropertyOrder(8)] IReadOnlyDictionary<string,string> AttributeOverrides,
    [property: JsonPropertyName("deviceId")]         [property: JsonPropertyOrder(6)] string?                    DeviceId = null,
    [property: JsonPropertyName("functionSlotId")]   [property: JsonPropertyOrder(7)] string?                    FunctionSlotId = null,
    [property: JsonPropertyName("stripId")]          [property: JsonPropertyOrder(9)] string?                    StripId = null,
    [property: JsonPropertyName("terminalId")]       [property: JsonPropertyOrder(10)] string?                   TerminalId = null,
    [property: JsonPropertyName("attributeOffsets")] [property: JsonPropertyOrder(11)] IReadOnlyDictionary<string, PointDto>? AttributeOffsets = null,
    [property: JsonPropertyName("attributeHeights")] [property: JsonPropertyOrder(12)] IReadOnlyDictionary<string, double>? AttributeHeights = null,
    [property: JsonPropertyName("hiddenLabels")]     [property: JsonPropertyOrder(13)] IReadOnlyList<string>?    HiddenLabels = null,
    [property: JsonPropertyName("plugId")]           [property: JsonPropertyOrder(14)] string?                   PlugId = null,
    [property: JsonPropertyName("plugPin")]          [property: JsonPropertyOrder(15)] int?                      PlugPin = null)
    : PageElementDto(Id);
