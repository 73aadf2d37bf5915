using System.IO;
using System.IO.Compression;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Serialization.Dtos;
using Torlalia.Serialization.Json;
using Torlalia.Serialization.Mapping;

namespace Torlalia.Serialization.Container;

/// <summary>Saves a full CrossWyers <c>.elecproj</c> container: zip parts in a
/// fixed order with clamped per-entry timestamps and optimal deflate, gated by
/// integrity validation.</summary>
public static class ProjectWriter
{
    /// <summary>The earliest timestamp a ZIP entry can carry (DOS epoch).</summary>
    private static readonly DateTimeOffset MinEntryTime = new(1980, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>ZIP's 2-second timestamp resolution caps entries at 2107.</summary>
    private static readonly DateTimeOffset MaxEntryTime = new(2107, 12, 31, 23, 59, 58, TimeSpan.Zero);

    /// <summary>Serializes <paramref name="project"/> into container bytes
    /// (manifest, project, devices, pages, symbols).</summary>
    public static byte[] WriteToBytes(Project project, ProjectStamp stamp)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(stamp);
        using MemoryStream buffer = new();
        Write(project, buffer, stamp);
        return buffer.ToArray();
    }

    /// <summary>Writes the container into <paramref name="destination"/> (must
    /// be seekable — the ZIP directory is written at the end).</summary>
    public static void Write(Project project, Stream destination, ProjectStamp stamp)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(destination);
        ArgumentNullException.ThrowIfNull(stamp);

        // Validation runs before the archive is created so a failing project leaves the
        // destination stream with no entries written.
        ProjectIntegrity.ValidateSelfContainment(project, "save");
        IReadOnlyList<SymbolDefinition> symbols = OrderedSymbols(project);
        ValidateSymbols(symbols, project.Settings.BaseGridMm);

        // ZIP entry times only cover 1980 to 2107 at 2-second steps; the manifest keeps the
        // unclamped stamp times.
        DateTimeOffset lastWrite = ClampToZipRange(stamp.Modified);
        using ZipArchive archive = new(destination, ZipArchiveMode.Create, leaveOpen: true);

        ManifestDto manifest = new(
            TorlaliaFormat.FormatVersion,
            TorlaliaFormat.MinReaderVersion,
            stamp.AppVersion,
            Created: stamp.Created,
            Modified: stamp.Modified,
            PageCount: project.Pages.Count);
        // Parts are written in a fixed order with identical timestamps, so the same project and
        // stamp give byte-for-byte repeatable output.
        AddEntry(archive, "manifest.json", lastWrite, TorlaliaJson.SerializeToUtf8Bytes(manifest));
        AddEntry(archive, "project.json", lastWrite, TorlaliaJson.SerializeToUtf8Bytes(ProjectMapper.ToDto(project.Metadata, project.Settings)));
        AddEntry(archive, "devices.json", lastWrite, TorlaliaJson.SerializeToUtf8Bytes(DeviceMapper.ToDto(project.Devices, project.TerminalStrips, project.Plugs)));
        // Page numbers are one-based and zero-padded to a shared width so ordinal sorting on read
        // restores page order.
        int pageDigits = ArchivePaths.PageDigits(project.Pages.Count);
        for (int index = 0; index < project.Pages.Count; index++)
        {
            AddEntry(
                archive,
                ArchivePaths.PageEntry(index + 1, pageDigits),
                lastWrite,
                TorlaliaJson.SerializeToUtf8Bytes(PageMapper.ToDto(project.Pages[index])));
        }
        // Every embedded symbol is written as its own entry keyed by its id.
        foreach (SymbolDefinition definition in symbols)
        {
            // Symbols are written sorted by id, keeping entry order independent of the
            // dictionary's enumeration order.
            AddEntry(archive, ArchivePaths.SymbolEntry(definition.Id.Value), lastWrite, TorlaliaJson.SerializeToUtf8Bytes(SymbolMapper.ToDto(definition)));
        }
    }

    /// <summary>Saves to <paramref name="path"/>, creating or overwriting the
    /// file and holding it with <see cref="FileShare.None"/> while writing.</summary>
    public static void WriteToFile(Project project, string path, ProjectStamp stamp)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        using FileStream stream = new(path, FileMode.Create, FileAccess.Write, FileShare.None);
        Write(project, stream, stamp);
    }

    /// <summary>Every embedded symbol, ordered by id ordinal.</summary>
    private static IReadOnlyList<SymbolDefinition> OrderedSymbols(Project project)
    {
        List<SymbolDefinition> ordered = new();
        // Ordinal comparison matches the reader's id handling and keeps output order stable
        // regardless of culture.
        ordered.AddRange(project.EmbeddedSymbols.Values.OrderBy(symbol => symbol.Id.Value, StringComparer.Ordinal));
        return ordered.AsReadOnly();
    }

    /// <summary>Save-gate integrity validation: a self-inconsistent definition
    /// throws before any entry is written.</summary>
    private static void ValidateSymbols(IReadOnlyList<SymbolDefinition> symbols, double baseGridMm)
    {
        List<string> failures = symbols
            .SelectMany(symbol => symbol.Validate(baseGridMm).Select(failure => symbol.Id.Value + ": " + failure))
            .ToList();
        if (failures.Count > 0)
        {
            throw new ProjectFormatException(
                "Refusing to save: embedded symbol definitions are invalid." +
                Environment.NewLine + string.Join(Environment.NewLine, failures));
        }
    }

    private static void AddEntry(ZipArchive archive, string name, DateTimeOffset lastWrite, byte[] content)
    {
        ZipArchiveEntry entry = archive.CreateEntry(name, CompressionLevel.Optimal);
        // Every entry gets the same clamped time instead of the current clock, so saved bytes
        // depend only on the stamp.
        entry.LastWriteTime = lastWrite;
        using Stream stream = entry.Open();
        stream.Write(content, 0, content.Length);
    }

    private static DateTimeOffset ClampToZipRange(DateTimeOffset value)
        => value < MinEntryTime ? MinEntryTime : value > MaxEntryTime ? MaxEntryTime : value;
}
