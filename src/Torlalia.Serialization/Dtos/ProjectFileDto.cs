using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>Top-level on-disk shape of a saved project file.</summary>
/// <param name="Metadata">Project metadata.</param>
/// <param name="Settings">Project settings.</param>
public sealed record ProjectFileDto(
    [property: JsonPropertyName("metadata"), JsonPropertyOrder(1)] MetadataDto Metadata,
    [property: JsonPropertyName("settings"), JsonPropertyOrder(2)] SettingsDto Settings
);
