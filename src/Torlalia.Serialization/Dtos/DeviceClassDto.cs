/*
 * Carries a device class key, prefix and description as three required strings, written to JSON in
 * that order.
 */
namespace Torlalia.Serialization.Dtos;

using System.Text.Json.Serialization;

public sealed record DeviceClassDto(
    [property: JsonPropertyName("key"),
        JsonPropertyOrder(1)] string Key,
    [property: JsonPropertyName("prefix"),
        JsonPropertyOrder(2)] string Prefix,
    [property: JsonPropertyName("description"),
        JsonPropertyOrder(3)] string Description
    );
