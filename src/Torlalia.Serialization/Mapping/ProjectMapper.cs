/*
 * Converts project metadata and settings into the DTO records of the project document and back
 * again. Writing copies each field and turns every nested collection (revisions, wire types,
 * device classes, PLC address patterns) into an array of its DTO record. Reading rebuilds the core
 * records and passes them to ModelFactory.CreateMetadata and ModelFactory.CreateSettings.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Serialization.Dtos;
using Torlalia.Serialization.Model;

namespace Torlalia.Serialization.Mapping;

/// <summary>
/// Translates between the immutable core records (<see cref="ProjectMetadata"/>,
/// <see cref="ProjectSettings"/>) and their canonical documents.
/// </summary>
internal static class ProjectMapper
{
    /// <summary>
    /// Builds the whole project document from the two private ToDto overloads below, metadata first
    /// and settings second.
    /// </summary>
    internal static ProjectFileDto ToDto(ProjectMetadata metadata, ProjectSettings settings) =>
        new(ToDto(metadata), ToDto(settings));

    /// <summary>
    /// Revisions are passed as an unmaterialised Select, so each RevisionDto becomes a
    /// RevisionEntry only when ModelFactory enumerates the sequence.
    /// </summary>
    internal static ProjectMetadata MetadataFromDto(MetadataDto dto) => ModelFactory.CreateMetadata(
        dto.Title,
        dto.JobNumber,
        dto.Client,
        dto.Site,
        dto.Designer,
        dto.DrawingStatus,
        dto.Created,
        dto.Revisions.Select(r => new RevisionEntry(r.Rev, r.Description, r.Date, r.By)));

    /// <summary>
    /// Only the PLC patterns have fallbacks. A null list is read as empty, and a pattern without a
    /// numberStep gets a step of 1. For example, a pattern whose step is absent is built with
    /// NumberStep 1.
    /// </summary>
    internal static ProjectSettings SettingsFromDto(SettingsDto dto) => ModelFactory.CreateSettings(
        dto.BaseGridMm,
        dto.CrossRefFormat,
        dto.DefaultWireTypeId,
        dto.WireTypes.Select(FromDto),
        dto.DeviceClasses.Select(d => new DeviceClass(d.Key, d.Prefix, d.Description)),
        (dto.PlcAddressPatterns ?? [])
            .Select(p => new PlcAddressPattern(p.Key, p.Name, p.Pattern, p.NumberStep ?? 1)));

    // --- to DTO -----------------------------------------------------------------------------------
    private static MetadataDto ToDto(ProjectMetadata metadata) => new(
        metadata.Title,
        metadata.JobNumber,
        metadata.Client,
        metadata.Site,
        metadata.Designer,
        metadata.DrawingStatus,
        metadata.Created,
        [.. metadata.Revisions.Select(r => new RevisionDto(r.Rev, r.Description, r.Date, r.By))]);

    /// <summary>
    /// The PLC pattern array is written even when it is empty. Each step is passed back as the core
    /// record holds it, so a step that defaulted to 1 on reading is written out explicitly.
    /// </summary>
    private static SettingsDto ToDto(ProjectSettings settings) => new(
        settings.BaseGridMm,
        settings.CrossRefFormat,
        settings.DefaultWireTypeId,
        [.. settings.WireTypes.Select(ToDto)],
        [.. settings.DeviceClasses.Select(d => new DeviceClassDto(d.Key, d.Prefix, d.Description))],
        [.. settings.PlcAddressPatterns.Select(p => new PlcAddressPatternDto(p.Key, p.Name, p.Pattern, p.NumberStep))]);

    /// <summary>
    /// This and FromDto copy the same nine wire-type fields in the same order, so a wire type
    /// round-trips field for field. A new field must be added to both.
    /// </summary>
    private static WireTypeDto ToDto(WireType wireType) => new(
        wireType.Id,
        wireType.Name,
        wireType.ColourHex,
        wireType.ColourName,
        wireType.DefaultCsaMm2,
        wireType.WeightMm,
        wireType.LineStyle,
        wireType.NumberPrefix,
        wireType.LiveWhenIsolated);

    // --- from DTO ---------------------------------------------------------------------------------
    private static WireType FromDto(WireTypeDto dto) => new(
        dto.Id,
        dto.Name,
        dto.ColourHex,
        dto.ColourName,
        dto.DefaultCsaMm2,
        dto.WeightMm,
        dto.LineStyle,
        dto.NumberPrefix,
        dto.LiveWhenIsolated);
}
