using System.Buffers;
using System.IO;
using System.Text.Json;

namespace Torlalia.App.Layout;

/// <summary>
/// Remembers where the tool panels were left.  It is a convenience, not state: a file that is
/// gone, empty, truncated, or schema-invalid yields the default arrangement, and nothing here
/// ever touches the document or the Sheet.
/// </summary>
/// <remarks>
/// <para>
/// The file lives next to the other per-user app state.  It carries a version number.
/// </para>
/// <para>
/// It stores side, order, widths, and the float's rectangle — and never which panels are open,
/// because there is no open state to remember (see <see cref="PanelLayout"/>).
/// </para>
/// </remarks>
public sealed class PanelLayoutStore
{
    /// <summary>
    /// Written into every file on save; the reader here never checks it, so a file of any version
    /// is read key by key and whatever it cannot use falls back to the default.
    /// </summary>
    private const int FileVersion = 1;

    // Stable, readable keys: a value renaming a future PanelPlacement property must not also
    // rename what is on disk.
    private const string PaletteKey = "palette";
    private const string PropertiesKey = "properties";

    private const string LeftKey = "left";
    private const string RightKey = "right";
    private const string FloatingKey = "floating";
    private const string HiddenKey = "hidden";

    /// <summary>
    /// Fixed two-space indent and LF line ends, so the same arrangement always produces the same
    /// bytes on any machine.
    /// </summary>
    private static readonly JsonWriterOptions WriterOptions = new()
    {
        Indented = true,
        IndentCharacter = ' ',
        IndentSize = 2,
        NewLine = "\n",
        SkipValidation = false,
    };

    private readonly PanelBounds _screen;

    /// <summary>
    /// Opens the store at <paramref name="filePath"/> (default <see cref="DefaultPath"/>) and
    /// applies whatever a previous session saved, falling back panel by panel to the default
    /// arrangement for anything the file is missing or gets wrong.
    /// </summary>
    /// <param name="screen">
    /// The bounds a stored float position is clamped to.  Passed in rather than read here so a
    /// test pins it; production reads the live virtual screen.
    /// </param>
    public PanelLayoutStore(string? filePath = null, PanelBounds? screen = null)
    {
        FilePath = filePath ?? DefaultPath;
        // Captured once, so a float rectangle read at startup and one set later are both clamped
        // against the same screen bounds.
        _screen = screen ?? VirtualScreen.Current;
        // Defaults go in before Read, so every path out of Read, whether early return or caught
        // exception, leaves a complete arrangement.
        Layout = PanelLayout.CreateDefault();
        Read();
    }

    /// <summary>Where the arrangement is remembered (per-user app state, not the repository).</summary>
    public static string DefaultPath { get; } = Path.Combine(Path.GetDirectoryName(Library.UserSymbolPreferences.DefaultPath)!, "panel-layout.json");

    /// <summary>The remembered file: <see cref="DefaultPath"/>, or whatever the constructor was given.</summary>
    public string FilePath { get; }

    /// <summary>The arrangement, to be handed to <see cref="PanelDocking"/>.</summary>
    public PanelLayout Layout { get; }

    /// <summary>
    /// Why the most recent write lost the arrangement, or <c>null</c> once a write has succeeded
    /// again.  Runtime-only: it describes this session's disk, not the arrangement, so it is
    /// deliberately not part of <see cref="PanelLayout"/> and never persisted.
    /// </summary>
    public string? LastWriteFailure { get; private set; }

    /// <summary>Opens the store at <paramref name="filePath"/> (default <see cref="DefaultPath"/>).</summary>
    public static PanelLayoutStore Load(string? filePath = null, PanelBounds? screen = null)
        => new(filePath, screen);

    /// <summary>Re-homes one panel, and writes it only when that changes a side's order.</summary>
    public bool SetSide(PanelId panel, PanelSide side) => WriteIf(Layout.SetSide(panel, side));

    /// <summary>Sets a float rectangle (clamped to the screen by <see cref="PanelLayout.SetFloatBounds"/>).</summary>
    public bool SetFloatBounds(PanelId panel, PanelBounds bounds) => WriteIf(Layout.SetFloatBounds(panel, bounds, _screen));

    /// <summary>Sets one side's width, dropping an implausibly small value.</summary>
    public bool SetWidth(PanelSide side, double width) => WriteIf(Layout.SetWidth(side, width));

    /// <summary>Sets one side's stack ratio, dropping an implausibly small value.</summary>
    public bool SetStackRatio(PanelSide side, double ratio) => WriteIf(Layout.SetStackRatio(side, ratio));

    /// <summary>Swaps one side's stacked order.</summary>
    public bool SwapStackOrder(PanelSide side) => WriteIf(Layout.SwapStackOrder(side));

    /// <summary>Returns to the default arrangement and forgets the saved one.</summary>
    public bool Reset()
    {
        // Taken before the reset, because after it the layout is always default and the answer
        // would always be false.
        var changed = !Layout.IsDefault;

        Layout.ResetToDefaults();

        // Always rewrite on an explicit reset, even when there was nothing away from the
        // default: the caller asked for the remembered arrangement to be forgotten, and leaving
        // a stale file behind would resurrect the old layout at the next launch.
        Write();

        return changed;
    }

    /// <summary>Writes only when something changed, so resizing a splitter is not a disk write per pixel.</summary>
    private bool WriteIf(bool changed)
    {
        if (changed)
        {
            Write();
        }

        return changed;
    }

    private void Read()
    {
        byte[] contents;

        try
        {
            // A missing file is the normal first launch, not a failure: the defaults set by the
            // constructor simply stand.
            if (!File.Exists(FilePath))
            {
                return;
            }

            contents = File.ReadAllBytes(FilePath);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // An unreadable file is the same as no file: the defaults already applied.
            return;
        }

        try
        {
            using var document = JsonDocument.Parse(contents);

            // Valid JSON whose root is an array, string or number carries no arrangement, so it is
            // treated like no file.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return;
            }

            var root = document.RootElement;

            // Sides are read before panels, so a panel's own side from "panels" is applied after
            // the side's stack order and wins when the two disagree.
            ReadSide(root, PanelSide.Left, LeftKey);
            ReadSide(root, PanelSide.Right, RightKey);
            ReadPanels(root);
        }
        catch (Exception exception) when (exception is JsonException or InvalidOperationException)
        {
            // Truncated or hand-broken JSON.  Reset, because a half-read arrangement is the one
            // state that is neither the file's nor the default's.
            Layout.ResetToDefaults();
        }
    }

    private void ReadSide(JsonElement root, PanelSide side, string key)
    {
        if (!TryObject(root, key, out var node))
        {
            return;
        }

        if (TryNumber(node, "width", out var width))
        {
            Layout.SetWidth(side, width);
        }

        if (TryNumber(node, "stackRatio", out var ratio))
        {
            Layout.SetStackRatio(side, ratio);
        }

        if (node.TryGetProperty("order", out var order) && order.ValueKind == JsonValueKind.Array)
        {
            // Names that are not strings, or that match no known panel, are dropped before the
            // order is applied, so an order of ["palette", 7, "unknown"] reaches SetStackOrder as
            // just the palette.
            Layout.SetStackOrder(
                side,
                order.EnumerateArray()
                    .Where(item => item.ValueKind == JsonValueKind.String)
                    .Select(item => PanelFor(item.GetString()))
                    .Where(panel => panel is not null)
                    .Select(panel => panel!.Value));
        }
    }

    private void ReadPanels(JsonElement root)
    {
        if (!TryObject(root, "panels", out var panels))
        {
            return;
        }

        // Driven by the known panels rather than by the file's keys, so an extra or misspelt panel
        // entry is ignored and a missing one keeps its default.
        foreach (var panel in PanelLayout.Panels)
        {
            if (!TryObject(panels, KeyFor(panel), out var node))
            {
                continue;
            }

            // An unknown side name makes SideFor return null and the panel keeps its current side
            // instead of being reset.
            if (node.TryGetProperty("side", out var side) && side.ValueKind == JsonValueKind.String
                && SideFor(side.GetString()) is { } placed)
            {
                Layout.SetSide(panel, placed);
            }

            // SetFloatBounds re-clamps the float rectangle, so a saved
            // rectangle for a monitor that is no longer there comes back in reach.
            if (TryObject(node, "float", out var rectangle)
                && TryNumber(rectangle, "left", out var left)
                && TryNumber(rectangle, "top", out var top)
                && TryNumber(rectangle, "width", out var width)
                && TryNumber(rectangle, "height", out var height))
            {
                Layout.SetFloatBounds(panel, new PanelBounds(left, top, width, height), _screen);
            }
        }
    }

    /// <summary>
    /// Checks the parent's kind too, because TryGetProperty throws InvalidOperationException on an
    /// element that is not an object.
    /// </summary>
    private static bool TryObject(JsonElement parent, string name, out JsonElement value)
    {
        if (parent.ValueKind == JsonValueKind.Object
            && parent.TryGetProperty(name, out value)
            && value.ValueKind == JsonValueKind.Object)
        {
            return true;
        }

        value = default;
        return false;
    }

    private static bool TryNumber(JsonElement parent, string name, out double value)
    {
        // NaN and infinity are refused here, so a width such as 1e400, which TryGetDouble reads as
        // infinity, never reaches the layout.
        if (parent.TryGetProperty(name, out var node)
            && node.ValueKind == JsonValueKind.Number
            && node.TryGetDouble(out value)
            && double.IsFinite(value))
        {
            return true;
        }

        value = 0;
        return false;
    }

    private void Write()
    {
        try
        {
            var directory = Path.GetDirectoryName(FilePath);

            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Serialised to memory first, so a serialisation error can never leave a half-written
            // file on disk.
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, WriterOptions))
            {
                writer.WriteStartObject();
                writer.WriteNumber("version", FileVersion);

                WriteSide(writer, PanelSide.Left, LeftKey);
                WriteSide(writer, PanelSide.Right, RightKey);

                writer.WriteStartObject("panels");
                foreach (var panel in PanelLayout.Panels)
                {
                    WritePanel(writer, panel);
                }

                writer.WriteEndObject(); // panels
                writer.WriteEndObject();
            }

            // A trailing LF, so the file is a well-formed text file to anything that reads lines.
            File.WriteAllBytes(FilePath, [.. stream.ToArray(), (byte)'\n']);

            // Cleared on success, so the property only ever describes the latest write.
            LastWriteFailure = null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // A failed save loses only the remembered arrangement, never the drawing and never
            // the app — and the failure stays readable in LastWriteFailure.
            LastWriteFailure = exception.Message;
        }
    }

    private void WriteSide(Utf8JsonWriter writer, PanelSide side, string key)
    {
        writer.WriteStartObject(key);
        writer.WriteNumber("width", Layout.WidthOf(side));
        writer.WriteNumber("stackRatio", Layout.StackRatioOf(side));

        writer.WriteStartArray("order");
        foreach (var panel in Layout.StackOrder(side))
        {
            writer.WriteStringValue(KeyFor(panel));
        }

        writer.WriteEndArray();

        writer.WriteEndObject();
    }

    private void WritePanel(Utf8JsonWriter writer, PanelId panel)
    {
        var placement = Layout.Placement(panel);

        writer.WriteStartObject(KeyFor(panel));
        writer.WriteString("side", KeyFor(placement.Side));

        if (placement.FloatBounds is { } bounds)
        {
            writer.WriteStartObject("float");
            writer.WriteNumber("left", bounds.Left);
            writer.WriteNumber("top", bounds.Top);
            writer.WriteNumber("width", bounds.Width);
            writer.WriteNumber("height", bounds.Height);
            writer.WriteEndObject();
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Every panel other than Palette maps to "properties", so a new PanelId value needs its own
    /// case here and in PanelFor, or it would share that key.
    /// </summary>
    private static string KeyFor(PanelId panel) => panel switch
    {
        PanelId.Palette => PaletteKey,
        _ => PropertiesKey,
    };

    /// <summary>
    /// Any side that is not Left, Right or Floating is written as "hidden"; SideFor must stay the
    /// exact inverse so a saved side reads back unchanged.
    /// </summary>
    private static string KeyFor(PanelSide side) => side switch
    {
        PanelSide.Left => LeftKey,
        PanelSide.Right => RightKey,
        PanelSide.Floating => FloatingKey,
        _ => HiddenKey,
    };

    private static PanelId? PanelFor(string? key) => key switch
    {
        PaletteKey => PanelId.Palette,
        PropertiesKey => PanelId.Properties,
        _ => null,
    };

    private static PanelSide? SideFor(string? key) => key switch
    {
        LeftKey => PanelSide.Left,
        RightKey => PanelSide.Right,
        FloatingKey => PanelSide.Floating,
        HiddenKey => PanelSide.Hidden,
        _ => null,
    };
}
