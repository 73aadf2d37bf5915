using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Plc;

/// <summary>
/// The *generated* symbol of a PLC rack: one box per module, a tick and a pin per channel, and a tag slot above the
/// body. Its id is <see cref="IdPrefix"/> followed by the device id.
/// </summary>
public static class PlcOverviewDefinition
{
    /// <summary>Every generated overview definition's id: this prefix + the device id.</summary>
    public const string IdPrefix = "project.plc-overview.";

    /// <summary>
    /// Baseline of the kind text, placed inside the head above the dividing line at HeadHeightMm.
    /// </summary>
    private const double KindBaselineMm = 5.0;

    /// <summary>
    /// The tag slot sits this far above the body's top edge, at a negative y.
    /// </summary>
    private const double TagGapMm = 2.5;

    /// <summary>The pitch between two channel pins, drawn as a tick spacing.</summary>
    public const double ChannelPitchMm = 5.0;

    /// <summary>Height of the generated overview's body rectangle.</summary>
    public const double BodyHeightMm = 20.0;

    /// <summary>Vertical position of the dividing line across each module's head.</summary>
    public const double HeadHeightMm = 7.5;

    /// <summary>How far below the body each channel pin stub runs, where it ends in the pin anchor.</summary>
    public const double PinStubMm = 2.5;

    /// <summary>The body width with no channels at all.</summary>
    public const double EmptyBodyWidthMm = 20.0;

    /// <summary>The generated body outline line weight.</summary>
    public const double BodyWeightMm = 0.35;

    /// <summary>The generated body detail line weight.</summary>
    public const double DetailWeightMm = 0.25;

    /// <summary>The generated text height.</summary>
    public const double TextHeightMm = 3.5;

    /// <summary>The catalog category the generated overview carries.</summary>
    public const string Category = "PLC and I/O";

    /// <summary>The presentation name the generated overview carries.</summary>
    public const string Name = "PLC rack overview";

    /// <summary>The id an overview of <paramref name="deviceId"/> carries.</summary>
    public static SymbolDefId OverviewIdFor(DeviceId deviceId) => new(IdPrefix + deviceId.Value);

    /// <summary>Does <paramref name="symbolDefId"/> name a generated overview?</summary>
    public static bool IsOverview(SymbolDefId symbolDefId)
        => symbolDefId.Value is { } value && value.StartsWith(IdPrefix, StringComparison.Ordinal);

    /// <summary>
    /// The overview symbol definition <paramref name="device"/> carries, built from its channel slots: one module per
    /// slot number, a 5 mm tick and a pin per channel, and the module's kind in its head when it carries one.
    /// Channel slots whose ids do not parse form one unnamed module at the end.
    /// When the project embeds a definition under the same id, the generated one is returned with the embedded
    /// version, bumped by one when the content differs.
    /// </summary>
    public static SymbolDefinition For(Project project, Device device)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(device);

        var modules = ModulesOf(device);
        var channelCount = modules.Sum(module => module.Channels.Count);
        // The width comes only from channel counts, five millimetres each, so a 16-channel DI plus
        // an 8-channel DO gives a 120 mm body. The fixed empty width applies only when there are
        // no channels.
        var bodyWidth = channelCount > 0 ? channelCount * ChannelPitchMm : EmptyBodyWidthMm;
        var stubEndMm = BodyHeightMm + PinStubMm;
        var graphics = new List<GraphicPrimitive>();
        var pins = new List<Pin>();
        // With no modules a single empty body is still drawn, so a PLC with no I/O slots keeps a
        // visible symbol.
        if (modules.Count == 0)
        {
            graphics.Add(new RectPrimitive(new Rect2D(0, 0, bodyWidth, BodyHeightMm), BodyWeightMm));
        }
        else
        {
            var left = 0.0;
            foreach (var module in modules)
            {
                var width = module.Channels.Count * ChannelPitchMm;
                graphics.Add(new RectPrimitive(new Rect2D(left, 0, width, BodyHeightMm), BodyWeightMm));
                graphics.Add(new LinePrimitive(
                    new Point2D(left, HeadHeightMm),
                    new Point2D(left + width, HeadHeightMm),
                    DetailWeightMm));
                if (module.KindKey.Length > 0)
                {
                    graphics.Add(new TextPrimitive(
                        new Point2D(left + width / 2, KindBaselineMm),
                        module.KindKey,
                        TextHeightMm));
                }

                // Ticks start half a pitch in from the module's left edge, so each one is centred
                // in its 5 mm cell. In a module starting at 0 the ticks fall at 2.5, 7.5, 12.5 and
                // so on.
                var channelLeft = left + ChannelPitchMm / 2;
                foreach (var channel in module.Channels)
                {
                    graphics.Add(new LinePrimitive(
                        new Point2D(channelLeft, BodyHeightMm),
                        new Point2D(channelLeft, stubEndMm),
                        BodyWeightMm));
                    // Each pin takes the channel slot's id, and the pin anchor sits at the bottom
                    // end of the stub.
                    pins.Add(new Pin(
                        channel.Id,
                        channel.Label,
                        new Point2D(channelLeft, stubEndMm),
                        PinDirection.Down));
                    channelLeft += ChannelPitchMm;
                }

                // Modules are laid side by side with no gap, so their widths add up to the full
                // body width.
                left += width;
            }
        }

        var generated = new SymbolDefinition(
            OverviewIdFor(device.Id),
            Version: 1,
            Name,
            Category,
            "IEC 60617",
            device.ClassKey,
            ["plc", "rack", "overview", "module", "generated"],
            new Rect2D(0, 0, bodyWidth, stubEndMm),
            graphics,
            pins,
            [new AttributeSlot("Tag", new Point2D(bodyWidth / 2, -TagGapMm), TextHeightMm, TextAnchor.CentreBaseline)],
            FunctionSlotKind.PlcRack);

        // An embedded copy under the same id keeps its version when the content matches, and moves
        // up one when it differs. Regenerating an unchanged rack therefore never bumps the
        // version.
        return project.EmbeddedSymbols.TryGetValue(generated.Id, out var embedded)
            ? generated with { Version = SameContent(embedded, generated) ? embedded.Version : embedded.Version + 1 }
            : generated;
    }

    /// <summary>The device's PLC channel slots, grouped by the slot number their ids carry, ordered by slot, then
    /// channel number, then position on the device. Slots whose ids do not parse form one unnamed module last.</summary>
    private static List<Module> ModulesOf(Device device)
    {
        // The device index is kept as a tiebreak, so channels that share a slot and number keep
        // their order on the device.
        var candidates = new List<(int slotNumber, int channel, int ordinal, FunctionSlot slot)>();
        var others = new List<FunctionSlot>();
        for (var i = 0; i < device.FunctionSlots.Count; i++)
        {
            var slot = device.FunctionSlots[i];
            // Only PLC I/O slots take part; every other function slot is left off the overview.
            if (slot.Kind != FunctionSlotKind.PlcChannel)
            {
                continue;
            }

            if (PlcChannelId.TryParse(slot.Id, out var slotNumber, out var channel))
            {
                candidates.Add((slotNumber, channel, i, slot));
            }
            else
            {
                others.Add(slot);
            }
        }

        // The sort is by slot number, then channel number, then device position. The slot number
        // is what the grouping below splits on.
        candidates.Sort(static (a, b) =>
        {
            var bySlot = a.slotNumber.CompareTo(b.slotNumber);
            if (bySlot != 0)
            {
                return bySlot;
            }

            var byChannel = a.channel.CompareTo(b.channel);
            return byChannel != 0 ? byChannel : a.ordinal.CompareTo(b.ordinal);
        });
        var modules = new List<Module>();
        var channels = new List<FunctionSlot>();
        int? previousSlot = null;
        foreach (var candidate in candidates)
        {
            // A new module starts whenever the slot number changes. This relies on the sort above
            // having put equal slot numbers next to each other.
            if (previousSlot is { } previous && previous != candidate.slotNumber)
            {
                // A module's kind is taken from its first channel, so mixed kinds within one slot
                // show only the first.
                modules.Add(new Module(channels[0].PlcKind, channels));
                channels = [];
            }

            previousSlot = candidate.slotNumber;
            channels.Add(candidate.slot);
        }

        if (channels.Count > 0)
        {
            modules.Add(new Module(channels[0].PlcKind, channels));
        }

        if (others.Count > 0)
        {
            // Slots whose ids do not parse form one module with an empty kind, so no head text is
            // drawn for it.
            modules.Add(new Module("", others));
        }

        return modules;
    }

    /// <summary>
    /// Whether <paramref name="embedded"/> carries the same content as <paramref name="generated"/> — everything but
    /// the id and the version.
    /// </summary>
    private static bool SameContent(SymbolDefinition embedded, SymbolDefinition generated)
    {
        // The id and version are left out of the comparison, because the version is the thing
        // being decided.
        return embedded.Name == generated.Name
            && embedded.Category == generated.Category
            && embedded.Standard == generated.Standard
            && embedded.DefaultClassKey == generated.DefaultClassKey
            && embedded.FunctionSlotKind == generated.FunctionSlotKind
            && embedded.Bounds == generated.Bounds
            && embedded.Keywords.SequenceEqual(generated.Keywords)
            && embedded.Graphics.SequenceEqual(generated.Graphics)
            && embedded.Pins.SequenceEqual(generated.Pins)
            && embedded.AttributeSlots.SequenceEqual(generated.AttributeSlots);
    }

    private sealed record Module(string KindKey, IReadOnlyList<FunctionSlot> Channels);
}
