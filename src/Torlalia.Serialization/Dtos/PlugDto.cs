using System.Text.Json.Serialization;
using Torlalia.Core.Devices;

namespace Torlalia.Serialization.Dtos;

/// <summary>DTO severing the on-disk plug representation from the domain record.</summary>
/// <param name="Id">Plug identifier.</param>
/// <param name="Tag">User-readable label.</param>
/// <param name="PinCount">Pin count of the plug.</param>
/// <param name="Gender">Plug gender, or null.</param>
public sealed record PlugDto(
    [property: JsonPropertyName("id"), JsonPropertyOrder(1)] string Id,
    [property: JsonPropertyName("tag"), JsonPropertyOrder(2)] string Tag,
    [property: JsonPropertyName("pinCount"), JsonPropertyOrder(3)] int PinCount,
    [property: JsonPropertyName("gender"), JsonPropertyOrder(4)] PlugGender? Gender = null
);
