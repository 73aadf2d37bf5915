/*
 * Exercises the project container format end to end. It saves atomically with a backup, reads back
 * from a file or from bytes, upgrades an older manifest through migration, and refuses malformed
 * containers with specific messages. It also opens a project whose wire has lost an end and undoes
 * a grouped transaction. Each test works in its own temporary folder, deleted with its contents on
 * Dispose, and starts from a fresh SampleProject. Save produces an in-memory container, and
 * RewriteEntry alters one JSON entry of it so the reader's checks can be provoked without
 * hand-built files.
 */
using System.IO.Compression;
using System.Text.Json.Nodes;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Serialization;
using Torlalia.Serialization.Container;

namespace Torlalia.Tests.Serialization;

public sealed class ProjectFileTests : IDisposable
{
    /// <summary>
    /// Created for each test instance under the system temp directory with a torlalia- prefix, so
    /// tests do not see each other's files.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("torlalia-").FullName;
    private string PathOf(string name) => Path.Combine(_folder, name);
    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void SaveThenOpen_GivesTheSameProject_AndKeepsTheOldFileAsBackup()
    {
        var sample = new SampleProject();
        var path = PathOf("plant.elecproj");
        var created = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero);
        // Saving twice to one path is what produces the backup: the second save finds an existing
        // target, which the test then expects as the .bak file.
        AtomicProjectSaver.SaveAtomic(sample.Project, path, "1.2.3", created);
        AtomicProjectSaver.SaveAtomic(sample.Project, path, "1.2.3", created);

        var loaded = ProjectReader.ReadFromFile(path);

        Assert.True(File.Exists(path + ".bak"));
        Assert.Equal(created, loaded.Manifest.Created);
        // A freshly written file is expected to be read as format version 13.
        Assert.Equal(13, loaded.FormatVersion);
        var page = Assert.Single(loaded.Project.Pages);
        var wire = Assert.IsType<Wire>(page.FindElement(sample.Wire));
        // The wire's end must still name pin A2 of the second coil after the round trip.
        Assert.Equal(ConnectionRef.ToPin(sample.Second, "A2"), wire.EndRef);
        var coil = Assert.IsType<SymbolInstance>(page.FindElement(sample.First));
        Assert.Equal(sample.Device, coil.DeviceId);
        Assert.Equal("coil", coil.FunctionSlotId);
        Assert.Equal("K1", loaded.Project.FindDevice(sample.Device)!.Tag);
        // The embedded definition read back must carry the same pins as the static Coil it was
        // embedded from.
        Assert.Equal(SampleProject.Coil.Pins, loaded.Project.EmbeddedSymbols[SampleProject.Coil.Id].Pins);
        Assert.Equal(sample.Project.Settings.WireTypes, loaded.Project.Settings.WireTypes);
    }

    [Fact]
    public void Save_IsRefusedForAPlacedSymbolThatIsNotEmbedded_AndLeavesTheTargetAlone()
    {
        var sample = new SampleProject();
        var path = PathOf("plant.elecproj");
        var page = sample.Project.Pages[0].Id;
        // Places an instance of a symbol id that was never embedded, which the saver must reject.
        sample.Stack.Execute(new AddSymbolCommand(page, new("lib.missing"), Torlalia.Core.Geometry.Placement.AtPoint(new(0, 0))));

        var error = Assert.Throws<ProjectFormatException>(
            () => AtomicProjectSaver.SaveAtomic(sample.Project, path, "1.0.0", DateTimeOffset.Now));
        Assert.Contains("lib.missing", error.Message);
        // The folder stays empty, so the refusal left no target, backup or other file behind.
        Assert.Empty(Directory.GetFiles(_folder));
    }

    [Fact]
    public void AnOlderFile_IsUpgradedThroughTheMigrationChain()
    {
        // Stamps the manifest as format 10 so the reader has to migrate it upward.
        var bytes = RewriteEntry(Save(new SampleProject()), "manifest.json", json =>
        {
            json["formatVersion"] = 10;
            json["minReaderVersion"] = 10;
        });

        var loaded = ProjectReader.ReadFromBytes(bytes);

        // FormatVersion keeps the version found in the file, while the manifest afterwards reports
        // the upgraded version 13.
        Assert.Equal(10, loaded.FormatVersion);
        Assert.Equal(13, loaded.Manifest.FormatVersion);
        Assert.Equal(13, loaded.Manifest.MinReaderVersion);
    }

    [Fact]
    public void Open_RefusesBrokenContainers()
    {
        var good = Save(new SampleProject());
        // Three arbitrary bytes are not a ZIP archive at all.
        Assert.Contains("bad ZIP", Assert.Throws<ProjectFormatException>(() => ProjectReader.ReadFromBytes([1, 2, 3])).Message);
        // A null edit drops devices.json, and the reader must name the missing entry in its
        // message.
        Assert.Contains("'devices.json'", Assert.Throws<ProjectFormatException>(
            () => ProjectReader.ReadFromBytes(RewriteEntry(good, "devices.json", null))).Message);
        // The manifest claims two pages while the container holds one.
        Assert.Contains("declares 2 page(s)", Assert.Throws<ProjectFormatException>(
            () => ProjectReader.ReadFromBytes(RewriteEntry(good, "manifest.json", json => json["pageCount"] = 2))).Message);
        // A file requiring version 14 must be refused as coming from a newer version.
        Assert.Contains("newer version", Assert.Throws<ProjectFormatException>(
            () => ProjectReader.ReadFromBytes(RewriteEntry(good, "manifest.json", json =>
            {
                json["formatVersion"] = 14;
                json["minReaderVersion"] = 14;
            }))).Message);
        // Appending a deep clone of the first device gives two devices with the same id; the clone
        // is needed because a JsonNode can belong to only one parent.
        Assert.Contains("Duplicate device id", Assert.Throws<ProjectFormatException>(
            () => ProjectReader.ReadFromBytes(RewriteEntry(good, "devices.json", json =>
                json["devices"]!.AsArray().Add(json["devices"]![0]!.DeepClone())))).Message);
    }

    [Fact]
    public void AProjectLeftWithADanglingWireEnd_StillOpens_ForCheckProjectToReport()
    {
        var sample = new SampleProject();
        // Removing the second coil leaves the wire's end referring to an element that no longer
        // exists.
        sample.Stack.Execute(new RemoveElementCommand(sample.Project.Pages[0].Id, sample.Second));

        var loaded = ProjectReader.ReadFromBytes(Save(sample)).Project;

        var nets = new Torlalia.Engine.Connectivity.ConnectivityEngine(loaded, new Torlalia.Core.Events.DocumentChangeBus());
        // The reader accepts the dangling end, and the validation rule then reports it as exactly
        // one finding.
        Assert.Single(new Torlalia.Engine.Validation.Rules.DanglingWireEndsRule(nets).Check(loaded));
    }

    [Fact]
    public void UndoAndRedo_RestoreTheEditedModel()
    {
        var sample = new SampleProject();
        var page = sample.Project.Pages[0];
        // Both edits run inside one transaction, so a single Undo or Redo reverses or reapplies
        // both together under the label Tidy up.
        using (sample.Stack.BeginTransaction("Tidy up"))
        {
            sample.Stack.Execute(new RemoveElementCommand(page.Id, sample.Wire));
            sample.Stack.Execute(new RenamePageCommand(page.Id, "Control"));
        }

        sample.Stack.Undo();
        Assert.NotNull(page.FindElement(sample.Wire));
        Assert.Equal("Page 1", page.Name);

        sample.Stack.Redo();
        Assert.Null(page.FindElement(sample.Wire));
        Assert.Equal("Control", page.Name);
        Assert.Equal("Tidy up", sample.Stack.UndoLabel);
    }

    /// <summary>
    /// Writes straight to bytes with version 1.0.0 and the current time for both stamps, without
    /// the atomic file save.
    /// </summary>
    private static byte[] Save(SampleProject sample) =>
        ProjectWriter.WriteToBytes(sample.Project, new ProjectStamp("1.0.0", DateTimeOffset.Now, DateTimeOffset.Now));

    /// <summary>Edits one JSON entry of a container; a null edit drops the entry.</summary>
    private static byte[] RewriteEntry(byte[] container, string entryName, Action<JsonObject>? edit)
    {
        // The container is copied into a growable MemoryStream because Update mode needs a stream
        // that can be read, written, sought and resized.
        using var stream = new MemoryStream();
        stream.Write(container);
        // leaveOpen keeps the stream usable after the archive is disposed. Disposing the archive
        // is what writes the changes, so ToArray must come after this block.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Update, leaveOpen: true))
        {
            // The entry must exist; an unknown name makes Open throw on the null entry.
            var entry = archive.GetEntry(entryName)!;
            JsonObject json;
            using (var reader = entry.Open())
                json = JsonNode.Parse(reader)!.AsObject();
            // The old entry is replaced by a new one rather than rewritten in place, so no
            // leftover bytes remain when the edited JSON is shorter.
            entry.Delete();
            if (edit is not null)
            {
                edit(json);
                using var writer = archive.CreateEntry(entryName).Open();
                writer.Write(System.Text.Encoding.UTF8.GetBytes(json.ToJsonString()));
            }
        }
        return stream.ToArray();
    }
}
