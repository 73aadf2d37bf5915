/*
 * Loads a project container from raw bytes, a file or a stream and returns the built domain
 * project. Read opens the ZIP, parses manifest.json and rejects malformed or too-new manifests. It
 * then gathers every part into one JSON tree under fixed keys, so the migration chain can upgrade
 * that tree in place from the manifest's format version. After migration it deserializes each part
 * from the tree, rejects duplicate or invalid embedded symbols, fills an empty Project through
 * ModelFactory and runs the integrity checks. Structural problems surface as
 * ProjectFormatException, naming the part at fault where possible.
 */
using System.IO;
using System.IO.Compression;
using System.Text.Json.Nodes;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Serialization.Dtos;
using Torlalia.Serialization.Json;
using Torlalia.Serialization.Mapping;
using Torlalia.Serialization.Migrations;
using Torlalia.Serialization.Model;

namespace Torlalia.Serialization.Container;

/// <summary>Opens a CrossWyers <c>.elecproj</c> container: unzip → read manifest
/// → migrate the document tree → map DTO → domain model, then check integrity.</summary>
public static class ProjectReader
{
    /// <summary>JSON-node keys the container parts are assembled under before a
    /// migration runs — migrations are written against this tree.</summary>
    internal const string ManifestKey = "manifest";
    internal const string ProjectKey = "project";
    internal const string DevicesKey = "devices";
    internal const string PagesKey = "pages";
    internal const string SymbolsKey = "symbols";

    /// <summary>Opens a project from its raw bytes.</summary>
    public static ProjectLoadResult ReadFromBytes(byte[] bytes, MigrationChain? migrations = null)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        using MemoryStream stream = new(bytes, writable: false);
        // The memory stream is disposed when Read returns; Read opens the archive with leaveOpen,
        // so the archive does not close this stream itself.
        return Read(stream, migrations);
    }

    /// <summary>Opens the <c>.elecproj</c> container at <paramref name="path"/>.</summary>
    public static ProjectLoadResult ReadFromFile(string path, MigrationChain? migrations = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        // FileShare.Read lets other readers open the file during the load but keeps writers out.
        return Read(stream, migrations);
    }

    /// <summary>Opens a project from <paramref name="source"/> (a seekable stream).
    /// <paramref name="migrations"/> defaults to <see cref="MigrationChain.Default"/>.</summary>
    public static ProjectLoadResult Read(Stream source, MigrationChain? migrations = null)
    {
        ArgumentNullException.ThrowIfNull(source);
        MigrationChain chain = migrations ?? MigrationChain.Default;

        using ZipArchive archive = OpenArchive(source);
        // The manifest is first read straight from its entry, before migration, so the version
        // guards see the numbers the file was actually saved with.
        ManifestDto manifest = TorlaliaJson.Deserialize<ManifestDto>(
            TorlaliaJson.ParseNode(ReadEntry(archive, "manifest.json"), "manifest.json"),
            "manifest.json");
        // Sanity runs before the reader-version check, so nonsense numbers such as a
        // minReaderVersion of 0 are reported as an invalid manifest, not as "too new".
        GuardManifestSanity(manifest);
        GuardReaderVersion(manifest);

        JsonObject document = AssembleRoot(archive, manifest);
        // The chain is given the pre-migration format version as its starting point and mutates
        // the document in place.
        chain.Upgrade(document, manifest.FormatVersion);

        // This manifest is deserialized again from the migrated tree and returned in the result,
        // while the result's version argument keeps the format version read before migration.
        ManifestDto manifestDto = TorlaliaJson.Deserialize<ManifestDto>(Require(document, ManifestKey), "manifest.json");
        ProjectFileDto projectDto = TorlaliaJson.Deserialize<ProjectFileDto>(Require(document, ProjectKey), "project.json");
        DevicesFileDto devicesDto = TorlaliaJson.Deserialize<DevicesFileDto>(Require(document, DevicesKey), "devices.json");
        // Page order follows the ordinal order of page entry names from AssembleRoot; a JSON null
        // element fails with its index, for example "pages[2] is null."
        List<Page> pages = RequireArray(document, PagesKey)
            .Select((node, index) => TorlaliaJson.Deserialize<PageDto>(node ?? throw new ProjectFormatException($"pages[{index}] is null."), $"pages[{index}]"))
            .Select(PageMapper.FromDto).ToList();
        List<SymbolDto> symbolDtos = RequireArray(document, SymbolsKey)
            .Select((node, index) => TorlaliaJson.Deserialize<SymbolDto>(node ?? throw new ProjectFormatException($"symbols[{index}] is null."), SymbolPartName(node, index)))
            .ToList();
        // Duplicates are checked on the DTOs before any mapping; ids are compared ordinally, so
        // "K1" and "k1" count as distinct.
        GuardSymbolEntries(symbolDtos);
        List<SymbolDefinition> symbols = symbolDtos.Select(SymbolMapper.FromDto).ToList();
        ProjectSettings settings = ProjectMapper.SettingsFromDto(projectDto.Settings);
        // Settings are mapped first because symbol validation needs the project's base grid.
        ValidateSymbols(symbols, settings.BaseGridMm);

        // Parts are added in a fixed order: metadata, settings, pages, devices, terminal strips,
        // plugs, then embedded symbols.
        Project project = ModelFactory.CreateEmptyProject();
        ModelFactory.SetMetadata(project, ProjectMapper.MetadataFromDto(projectDto.Metadata));
        ModelFactory.SetSettings(project, settings);
        foreach (Page page in pages)
        {
            ModelFactory.AddPage(project, page);
        }
        foreach (DeviceDto device in devicesDto.Devices)
        {
            ModelFactory.AddDevice(project, DeviceMapper.FromDto(device));
        }
        foreach (TerminalStripDto strip in devicesDto.TerminalStrips)
        {
            ModelFactory.AddTerminalStrip(project, DeviceMapper.FromDto(strip));
        }
        // A devices part with no plugs list is read as having no plugs; devices and terminal
        // strips get no such fallback.
        foreach (PlugDto plug in devicesDto.Plugs ?? Array.Empty<PlugDto>())
        {
            ModelFactory.AddPlug(project, DeviceMapper.FromDto(plug));
        }
        foreach (SymbolDefinition symbol in symbols)
        {
            ModelFactory.EmbedSymbol(project, symbol);
        }
        // Checks run only once the project is fully assembled, so a cross-reference is judged
        // against all loaded parts.
        ProjectIntegrity.ValidateSelfContainment(project, "open");
        ProjectIntegrity.Validate(project);
        return new ProjectLoadResult(project, manifestDto, manifest.FormatVersion);
    }

    private static void GuardManifestSanity(ManifestDto manifest)
    {
        // For example, formatVersion 0 is rejected here whatever minReaderVersion says.
        if (manifest.FormatVersion < 1 || manifest.MinReaderVersion < 1)
        {
            throw new ProjectFormatException(
                $"The manifest is invalid: formatVersion {manifest.FormatVersion} / minReaderVersion {manifest.MinReaderVersion} — both must be at least 1.");
        }
        // For example, minReaderVersion 14 with formatVersion 13 is rejected.
        if (manifest.MinReaderVersion > manifest.FormatVersion)
        {
            throw new ProjectFormatException(
                $"The manifest is invalid: minReaderVersion {manifest.MinReaderVersion} exceeds " +
                $"formatVersion {manifest.FormatVersion}.");
        }
        if (manifest.PageCount < 0)
        {
            throw new ProjectFormatException($"The manifest is invalid: pageCount {manifest.PageCount}.");
        }
    }

    /// <summary>Symbol ids are unique per container: a container that embeds
    /// the same symbol id more than once is rejected with a clear message.</summary>
    private static void GuardSymbolEntries(IReadOnlyList<SymbolDto> symbols)
    {
        // Ordinal grouping and sorting keep the message stable, with each repeated id listed once,
        // for example "A1, B2".
        List<string> duplicates = symbols
            .GroupBy(s => s.SymbolId, StringComparer.Ordinal)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key)
            .Order(StringComparer.Ordinal)
            .ToList();
        if (duplicates.Count > 0)
        {
            throw new ProjectFormatException(
                "The container embeds the same symbol more than once: " + string.Join(", ", duplicates) + ".");
        }
    }

    // Names a symbol part by its entry path when its id is readable, else by
    // its position in the symbols array.
    private static string SymbolPartName(JsonNode? node, int index)
        => node?["symbolId"]?.GetValue<string>() is { Length: > 0 } symbolId
            ? ArchivePaths.SymbolEntry(symbolId)
            : $"symbols[{index}]";

    private static void GuardReaderVersion(ManifestDto manifest)
    {
        // With SupportedReaderVersion 13, a manifest whose minReaderVersion is 13 opens and 14
        // throws; formatVersion alone never blocks the open here.
        if (manifest.MinReaderVersion <= TorlaliaFormat.SupportedReaderVersion)
        {
            return;
        }
        throw new ProjectFormatException(
            $"This project was saved by a newer version of CrossWyers and cannot be opened. " +
            $"It requires reader version {manifest.MinReaderVersion}, but this build supports up to " +
            $"{TorlaliaFormat.SupportedReaderVersion} (file format version {manifest.FormatVersion}, " +
            $"written by app version '{manifest.AppVersion}'). Update CrossWyers and try again.");
    }

    private static ZipArchive OpenArchive(Stream source)
    {
        try
        {
            // leaveOpen keeps the caller's stream open after the archive is disposed; a corrupt
            // ZIP's InvalidDataException is rethrown as a format error with the original as its
            // inner exception.
            return new ZipArchive(source, ZipArchiveMode.Read, leaveOpen: true);
        }
        catch (InvalidDataException exception)
        {
            throw new ProjectFormatException(
                "The file is not a valid .elecproj container (bad ZIP archive): " + exception.Message, exception);
        }
    }

    private static JsonObject AssembleRoot(ZipArchive archive, ManifestDto manifest)
    {
        JsonArray pages = new();
        // Ordinal order of entry names decides page order.
        foreach (string entry in OrderedEntries(archive, ArchivePaths.IsPageEntry))
        {
            pages.Add(TorlaliaJson.ParseNode(ReadEntry(archive, entry), entry));
        }
        // Only pages are counted against the manifest; the symbol entries are not checked against
        // any declared count.
        if (pages.Count != manifest.PageCount)
        {
            throw new ProjectFormatException(
                $"The manifest declares {manifest.PageCount} page(s) but the container holds {pages.Count}.");
        }
        JsonArray symbols = new();
        foreach (string entry in OrderedEntries(archive, ArchivePaths.IsSymbolEntry))
        {
            symbols.Add(TorlaliaJson.ParseNode(ReadEntry(archive, entry), entry));
        }
        // manifest.json is parsed again into a fresh node for the tree, separate from the DTO used
        // by the guards.
        return new JsonObject
        {
            [ManifestKey] = TorlaliaJson.ParseNode(ReadEntry(archive, "manifest.json"), "manifest.json"),
            [ProjectKey] = TorlaliaJson.ParseNode(ReadEntry(archive, "project.json"), "project.json"),
            [DevicesKey] = TorlaliaJson.ParseNode(ReadEntry(archive, "devices.json"), "devices.json"),
            [PagesKey] = pages,
            [SymbolsKey] = symbols,
        };
    }

    private static IEnumerable<string> OrderedEntries(ZipArchive archive, Func<string, bool> predicate)
        => archive.Entries
            .Select(entry => entry.FullName)
            .Where(predicate)
            .OrderBy(name => name, StringComparer.Ordinal);

    private static byte[] ReadEntry(ZipArchive archive, string entryName)
    {
        // GetEntry matches the entry name exactly, so a part stored under another path counts as
        // missing.
        ZipArchiveEntry entry = archive.GetEntry(entryName)
            ?? throw new ProjectFormatException($"The container is missing the required part '{entryName}'.");
        using Stream stream = entry.Open();
        using MemoryStream buffer = new();
        // The whole entry is decompressed into memory before parsing.
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }

    /// <summary>
    /// A key holding JSON null also returns null from the indexer, so it is reported as missing
    /// too.
    /// </summary>
    private static JsonNode Require(JsonObject root, string key)
        => root[key] ?? throw new ProjectFormatException($"The migrated document is missing '{key}'.");

    /// <summary>
    /// A key that is present but is not an array gets its own message.
    /// </summary>
    private static JsonArray RequireArray(JsonObject root, string key)
        => Require(root, key) as JsonArray
           ?? throw new ProjectFormatException($"The migrated document's '{key}' is not an array.");

    /// <summary>Load-time integrity validation: every embedded definition must
    /// pass its checks, otherwise the whole open fails.</summary>
    private static void ValidateSymbols(IReadOnlyList<SymbolDefinition> symbols, double baseGridMm)
    {
        // All failures are collected before throwing, each prefixed with its symbol id as "id:
        // message", so one error lists every invalid definition.
        List<string> failures = symbols
            .SelectMany(symbol => symbol.Validate(baseGridMm).Select(failure => symbol.Id.Value + ": " + failure))
            .ToList();
        if (failures.Count > 0)
        {
            throw new ProjectFormatException(
                "Refusing to open: embedded symbol definitions are invalid." +
                Environment.NewLine + string.Join(Environment.NewLine, failures));
        }
    }
}
