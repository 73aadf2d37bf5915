using System.Text.Json.Serialization;
using Torlalia.Core.Devices;

namespace Torlalia.Serialization.Dtos;

/// <summary>One function slot of a device.</summary>
public sealed record FunctionSlotDto(
    [property: JsonPropertyName("id"), JsonPropertyOrder(1)] string Id,
    [property: JsonPropertyName("label"), JsonPropertyOrder(2)] string Label,
    [property: JsonPropertyName("kind"), JsonPropertyOrder(3)] FunctionSlotKind Kind,
    [property: JsonPropertyName("max"), JsonPropertyOrder(4)] int Max,
    [property: JsonPropertyName("description"), JsonPropertyOrder(5)] string? Description = null,
    [property: JsonPropertyName("plcKind"), JsonPropertyOrder(6)] string? PlcKind = null);
