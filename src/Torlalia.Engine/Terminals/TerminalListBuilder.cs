using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Connectivity;
using Torlalia.Engine.CrossReferences;
using Torlalia.Engine.Devices;

namespace Torlalia.Engine.Terminals;

/// <summary>
/// Builds the terminal lists of a project, one per terminal strip. A terminal list is a
/// document: never stored, always recomputed from the board's connectivity.
/// Bound to one project and its connectivity graph.
/// </summary>
public sealed class TerminalListBuilder
{
    private readonly Project _project;
    private readonly ConnectivityEngine _connectivity;

    /// <exception cref="ArgumentException">
    /// <paramref name="connectivity"/> is bound to a different project — designations would
    /// resolve against an index that never saw the rows.
    /// </exception>
    public TerminalListBuilder(Project project, ConnectivityEngine connectivity)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(connectivity);
        // Reference identity, not equality: the engine must be bound to this very project
        // instance.
        if (!ReferenceEquals(project, connectivity.Project))
            throw new ArgumentException(
                "The connectivity engine is bound to a different project than the one being listed.",
                nameof(connectivity));
        _project = project;
        _connectivity = connectivity;
    }

    /// <summary>The list of one strip, or <c>null</c> when the board holds no such strip.</summary>
    public TerminalList? Build(StripId stripId)
    {
        // Strips are matched by id with a linear scan; the first match is used if ids repeat.
        var strip = _project.TerminalStrips.FirstOrDefault(s => s.Id == stripId);
        return strip is null ? null : Build(strip);
    }

    /// <summary>Every strip of the board as its list, in project order.</summary>
    public IReadOnlyList<TerminalList> BuildAll()
    {
        // One index is shared across all strips so the pages are scanned once, not once per strip.
        var index = new PlacementIndex(_project);
        var lists = new List<TerminalList>();
        lists.AddRange(_project.TerminalStrips.Select(strip => Build(strip, index)));
        return lists.AsReadOnly();
    }

    public TerminalList Build(TerminalStrip strip)
    {
        ArgumentNullException.ThrowIfNull(strip);
        // A single-strip build pays for a full index of every page.
        return Build(strip, new PlacementIndex(_project));
    }

    /// <summary>
    /// One strip as its list. Every row joins across every page of the board: the terminal's
    /// binding finds the instance placed on it (on any page), the instance's function resolves
    /// to the symbol pin behind each side, and connectivity names the remote end.
    /// A strip no instance was yet bound to still lists all its terminals, with empty sides,
    /// never invents rows.
    /// </summary>
    private TerminalList Build(TerminalStrip strip, PlacementIndex index)
    {
        var rows = new List<TerminalListRow>(strip.Terminals.Count);
        var terminalIds = new HashSet<TerminalId>();
        var blocks = TerminalBlocks.Of(strip);
        foreach (var terminal in strip.Terminals)
        {
            terminalIds.Add(terminal.Id);
            rows.Add(BuildRow(strip, terminal, rows.Count, index, blocks));
        }

        var dangling = new List<DanglingTerminalInstance>();
        foreach (var (page, instance) in index.BoundToStrip(strip.Id))
        {
            // BoundToStrip only returns instances whose Terminal binding was non-null when
            // indexed, so the null-forgiving access holds.
            var bound = instance.Terminal!;
            // An instance bound to this strip whose terminal id matches no terminal still on the
            // strip is reported as dangling rather than given a row.
            if (!terminalIds.Contains(bound.TerminalId))
                dangling.Add(new DanglingTerminalInstance(
                    instance.Id, page.Id, page.Number, instance.Placement.At,
                    LocationOf((page, instance)), strip.Id, bound.TerminalId));
        }

        return new TerminalList(
            strip.Id, strip.Tag, strip.Location, rows, dangling);
    }

    private TerminalListRow BuildRow(
        TerminalStrip strip,
        Terminal terminal,
        int railIndex,
        PlacementIndex index,
        IReadOnlyList<TerminalBlock> blocks)
    {
        var located = TerminalBlocks.Locate(blocks, terminal.Id);
        // A terminal in no block reads as level 1 of 1.
        int level = located?.Level ?? 1, levelCount = located?.LevelCount ?? 1;
        // The first instance in page-number order bound to this terminal wins; later duplicates
        // are not shown in the row.
        if (index.BoundTo(strip.Id, terminal.Id) is not var (page, instance))
        {
            return new TerminalListRow(
                strip.Id, terminal.Id, railIndex, terminal.Number, terminal.Kind, terminal.CsaMm2,
                terminal.JumperToNext, null, null, null, null, null,
                TerminalSideView.Unbound(TerminalSide.Internal),
                TerminalSideView.Unbound(TerminalSide.External), terminal.BlockId, level, levelCount,
                terminal.JumperToNextLevel);
        }

        var definition = InstanceFunction.DefinitionOf(_project, instance);
        return new TerminalListRow(
            strip.Id, terminal.Id, railIndex, terminal.Number, terminal.Kind, terminal.CsaMm2,
            terminal.JumperToNext, instance.Id, page.Id, page.Number,
            instance.Placement.At, LocationOf((page, instance)),
            BuildSide(TerminalSide.Internal, instance, definition, index),
            BuildSide(TerminalSide.External, instance, definition, index),
            terminal.BlockId, level, levelCount, terminal.JumperToNextLevel);
    }

    private TerminalSideView BuildSide(
        TerminalSide side,
        SymbolInstance instance,
        SymbolDefinition? definition,
        PlacementIndex index)
    {
        string? pinId = TerminalSymbols.PinIdFor(definition, side);
        // A definition with no pin for this side leaves the side unbound, as for an unplaced
        // terminal.
        if (pinId is null) return TerminalSideView.Unbound(side);

        // A pin on no net has no remote end: the side keeps its pin id but lists no connections
        // and no wire numbers.
        var net = _connectivity.NetOfPin(instance.Id, pinId);
        if (net is null) return new TerminalSideView(side, pinId, null, [], []);

        var pin = new PinRef(instance.Id, pinId);
        var run = _connectivity.WiringRunOfPin(pin);
        var connections = new List<TerminalConnection>();
        var seenDestinations = new HashSet<string>(StringComparer.Ordinal);
        // The wiring run, when connectivity reports one, narrows the walk to that run; otherwise
        // every node of the whole net is listed.
        foreach (var node in run?.Nodes ?? net.Nodes)
        {
            switch (node.Kind)
            {
                case NetNodeKind.Pin:
                    // The terminal's own pin is on its net too and must not list itself as a
                    // connection.
                    if (node.AsPin() == pin) break;
                    var pinConnection = Describe(node.AsPin(), index);
                    if (pinConnection is not null) connections.Add(pinConnection);
                    break;

                case NetNodeKind.PageLink:
                    var linkConnection = Describe(node.ElementId, index);
                    // Several arrows of one link group render the same text; only the first is
                    // kept, so a side names each destination once. Device pins are not
                    // deduplicated this way.
                    if (linkConnection is not null && seenDestinations.Add(linkConnection.Text))
                        connections.Add(linkConnection);
                    break;
            }
        }
        return new TerminalSideView(
            side, pinId, net.Id, Ordered(connections), WireNumbersOf(net, index));
    }

    /// <summary>A side's connections in a stable order — ordinal by their text.</summary>
    private static IReadOnlyList<TerminalConnection> Ordered(List<TerminalConnection> connections)
    {
        var ordered = new List<TerminalConnection>();
        // Ordinal text order keeps the list independent of the net's node order and of the
        // culture, so rebuilding gives identical output.
        ordered.AddRange(connections.OrderBy(c => c.Text, StringComparer.Ordinal));
        return ordered.AsReadOnly();
    }

    /// <summary>What a wired device pin names on a terminal list — <c>null</c> for an unplaced id.</summary>
    private TerminalConnection? Describe(PinRef pin, PlacementIndex index)
    {
        // Returns null when the pin's instance is not on any page, and that connection is then
        // silently omitted from the side.
        if (index.Instance(pin.InstanceId) is not var (page, instance)) return null;
        string pinLabel = LabelOf(InstanceFunction.DefinitionOf(_project, instance), pin.PinId);
        // A pin on an instance standing on a strip terminal reads as "strip tag:terminal number",
        // e.g. "X1:4", ahead of any plug or device binding.
        var (strip, terminal) = ResolveBinding(instance);
        if (strip is not null && terminal is not null)
            return new TerminalConnection(
                TerminalConnectionKind.StripTerminal,
                $"{strip.Tag}:{terminal.Number}",
                instance.Id, pin.PinId, page.Id, page.Number, LocationOf((page, instance)),
                StripId: strip.Id, TerminalId: terminal.Id);

        // A plug pin has no terminal strip at all — the label reads the pin's designation
        // on its plug, never a strip terminal label.
        if (instance.Plug is { } binding && _project.FindPlug(binding.PlugId) is { } plug)
            return new TerminalConnection(
                TerminalConnectionKind.Plug,
                plug.DesignationOf(binding.Pin),
                instance.Id, pin.PinId, page.Id, page.Number, LocationOf((page, instance)),
                PlugId: plug.Id);

        // With no device, or a device id the project no longer finds, the label falls back to the
        // symbol's short name.
        var device = instance.DeviceId is { } deviceId ? _project.FindDevice(deviceId) : null;
        string deviceLabel = device?.Tag ?? TerminalSymbols.ShortName(instance.SymbolDefId);
        return new TerminalConnection(
            TerminalConnectionKind.DevicePin,
            $"{deviceLabel}:{pinLabel}",
            instance.Id, pin.PinId, page.Id, page.Number, LocationOf((page, instance)),
            DeviceId: device?.Id);
    }

    /// <summary>What a page-link arrow names on a terminal list — a back-reference, never a device.</summary>
    private TerminalConnection? Describe(ElementId arrowId, PlacementIndex index)
    {
        // An id that is missing or is not a page-link arrow yields no connection.
        if (index.Element(arrowId) is not var (page, element) ||
            element is not PageLinkArrow arrow)
            return null;
        return new TerminalConnection(
            TerminalConnectionKind.PageLink,
            arrow.LinkGroupId,
            arrow.Id, null, page.Id, page.Number,
            CrossRefFormat.Render(_project.Settings.CrossRefFormat, page, GridReference.ZoneOf(page, arrow.Position)));
    }

    /// <summary>
    /// The labels printed on the net's wires, in first-seen order, deduplicated.
    /// </summary>
    private static IReadOnlyList<string> WireNumbersOf(Net net, PlacementIndex index)
    {
        var numbers = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var wireId in net.Wires)
        {
            // Wires not on any page, non-wire elements and blank wire numbers are skipped, so a
            // net may yield an empty list.
            if (index.Element(wireId) is not var (_, element) ||
                element is not Wire { WireNumber: { } number } ||
                string.IsNullOrWhiteSpace(number))
                continue;
            // Ordinal comparison: "L1" and "l1" count as two different numbers.
            if (seen.Add(number)) numbers.Add(number);
        }
        return numbers;
    }

    /// <summary>Strip and terminal a symbol instance stands on; <c>(null, null)</c> when unbound or the board lost either part.</summary>
    private (TerminalStrip? Strip, Terminal? Terminal) ResolveBinding(SymbolInstance instance)
    {
        if (instance.Terminal is not { } binding)
            return (null, null);
        var strip = _project.TerminalStrips.FirstOrDefault(candidate => candidate.Id == binding.StripId);
        // The terminal is looked up only when the strip exists, so a removed strip yields (null,
        // null) and a removed terminal yields (strip, null); both fall through to the plug or
        // device label.
        var terminal = strip?.Terminals.FirstOrDefault(terminal => terminal.Id == binding.TerminalId);
        return (strip, terminal);
    }

    /// <summary>The symbol pin's label, or the raw pin id when the catalogue dropped the pin.</summary>
    private static string LabelOf(SymbolDefinition? definition, string pinId)
    {
        if (definition is null) return pinId;
        foreach (var pin in definition.Pins)
            if (string.Equals(pin.Id, pinId, StringComparison.Ordinal))
                return string.IsNullOrWhiteSpace(pin.Label) ? pinId : pin.Label;
        return pinId;
    }

    private string LocationOf((Page Page, SymbolInstance Instance) placed)
        => CrossRefFormat.Render(
            _project.Settings.CrossRefFormat,
            placed.Page,
            GridReference.ZoneOf(placed.Page, placed.Instance));

    /// <summary>
    /// Per-build lookup of every element on every page and every symbol instance bound to a
    /// terminal row, built in a single pass.
    /// </summary>
    private sealed class PlacementIndex
    {
        private readonly Dictionary<ElementId, (Page Page, ElementBase Element)> _elements = [];
        private readonly Dictionary<StripId, List<(Page Page, SymbolInstance Instance)>> _byStrip = [];

        internal PlacementIndex(Project project)
        {
            // Pages are walked by number so each strip's bound instances are in page order; that
            // order decides which duplicate BoundTo returns and the order of dangling entries.
            foreach (var page in project.Pages.OrderBy(p => p.Number))
                foreach (var element in page.Elements)
                {
                    // Element ids are assumed unique across the project; a repeated id keeps the
                    // later page's element.
                    _elements[element.Id] = (page, element);
                    if (element is not SymbolInstance instance || instance.Terminal is not { } binding)
                        continue;
                    if (!_byStrip.TryGetValue(binding.StripId, out var list))
                        _byStrip[binding.StripId] = list = [];
                    list.Add((page, instance));
                }
        }

        internal (Page Page, ElementBase Element)? Element(ElementId id)
            => _elements.TryGetValue(id, out var found) ? found : null;

        internal (Page Page, SymbolInstance Instance)? Instance(ElementId id)
            => _elements.TryGetValue(id, out var found) && found.Element is SymbolInstance instance
                ? (found.Page, instance)
                : null;

        internal IReadOnlyList<(Page Page, SymbolInstance Instance)> BoundToStrip(StripId strip)
            => _byStrip.TryGetValue(strip, out var list) ? list : [];

        internal (Page Page, SymbolInstance Instance)? BoundTo(StripId strip, TerminalId terminal)
        {
            foreach (var placed in BoundToStrip(strip))
                if (placed.Instance.Terminal!.TerminalId == terminal)
                    return placed;
            return null;
        }
    }
}
