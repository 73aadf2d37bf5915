/*
 * Carries one revision-history entry to and from JSON, mapping each property to a lower-case key
 * and fixing the order keys are written in.
 */
using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

public sealed record RevisionDto(
    [property: JsonPropertyName("rev"), JsonPropertyOrder(1)] string Rev,
    [property: JsonPropertyName("description"), JsonPropertyOrder(2)] string Description,
    [property: JsonPropertyName("date"), JsonPropertyOrder(3)] DateOnly Date,
    [property: JsonPropertyName("by"), JsonPropertyOrder(4)] string By
);
