/*
 * Derives electrical nets from a project's drawing with a union-find over wire, junction,
 * page-link and pin nodes. Build indexes every page's elements in a fixed page order, attaches
 * each wire end to the node its reference resolves to, and unions page-link arrows that share a
 * designation. It then snapshots the components as wiring runs before merging pins across bridged
 * terminal groups. Assemble sorts components and runs into canonical order, numbers the nets from
 * 1 and builds the lookup tables handed to NetSet, together with the dangling ends and link groups
 * gathered along the way.
 */
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Terminals;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// Derives the project's <see cref="NetSet"/> from its drawing.
/// </summary>
public static class NetBuilder
{
    public static NetSet Build(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var graph = new UnionFind();
        var terminals = new TerminalIndex();
        var pageOf = new Dictionary<ElementId, PageId>();
        var pageOrder = new Dictionary<PageId, int>();
        var wires = new List<(Page Page, Wire Wire)>();
        var arrows = new List<PageLinkArrow>();
        // Records which symbol instances are bound to which strip terminal, so bridges can later
        // reach their pins.
        var bound = new BoundTerminals();
        // Keyed by instance id; holds only the pins some wire end actually resolved to, which are
        // the only pins a bridge can join.
        var wiredPins = new Dictionary<ElementId, List<NetNode>>();

        // Pages by number, then by id, so the result does not depend on insertion order.
        var orderedPages = project.Pages
            .OrderBy(page => page.Number)
            .ThenBy(page => page.Id.Value, StringComparer.Ordinal)
            .ToList();

        // The position in the sorted list becomes the page's rank in pageOrder, which later orders
        // each net's pages and the dangling ends.
        for (var position = 0; position < orderedPages.Count; position++)
        {
            var page = orderedPages[position];
            pageOrder[page.Id] = position;
            foreach (var element in page.Elements)
            {
                // Symbol instances are recorded too, so pin nodes, whose ElementId is the instance
                // id, can find their page.
                pageOf[element.Id] = page.Id;
                switch (element)
                {
                    case Wire wire:
                        graph.Add(NetNode.ForWire(wire.Id));
                        wires.Add((page, wire));
                        break;

                    case Junction junction:
                        graph.Add(NetNode.ForJunction(junction.Id));
                        terminals.Add(junction.Id, NetNodeKind.Junction);
                        break;

                    case PageLinkArrow arrow:
                        graph.Add(NetNode.ForPageLink(arrow.Id));
                        terminals.Add(arrow.Id, NetNodeKind.PageLink);
                        arrows.Add(arrow);
                        break;

                    // An instance adds no graph node of its own; its pins reach the graph only
                    // through a wire end that resolves to them.
                    case SymbolInstance instance:
                        terminals.Add(instance.Id, NetNodeKind.Pin);
                        bound.Add(instance);
                        break;
                }
            }
        }

        // Wire ends → connection points.
        var dangling = new List<DanglingEnd>();
        foreach (var (page, wire) in wires)
        {
            // A wire whose ends both fail to resolve still stays in the graph as a component of
            // its own.
            Attach(graph, terminals, wiredPins, dangling, page, wire, WireEnd.Start, wire.StartRef);
            Attach(graph, terminals, wiredPins, dangling, page, wire, WireEnd.End, wire.EndRef);
        }

        // Arrows sharing a designation are unioned, whether or not the group is paired.
        var linkGroups = UnionLinkGroups(graph, arrows);

        // The wiring runs, before terminal bridges merge them.
        var runs = graph.Components();

        // Terminal bridges.
        UnionBridges(graph, project, bound, wiredPins);

        // Ends sort by page rank, then wire id ordinally, then by the WireEnd value; e.g. on the
        // same page, wire "A" sorts before wire "B" whatever their ends.
        dangling.Sort((a, b) =>
        {
            var byPage = Order(pageOrder, a.PageId).CompareTo(Order(pageOrder, b.PageId));
            return byPage != 0 ? byPage : string.CompareOrdinal(a.WireId.Value, b.WireId.Value) != 0
                ? string.CompareOrdinal(a.WireId.Value, b.WireId.Value)
                : a.End.CompareTo(b.End);
        });

        return Assemble(graph, runs, pageOf, pageOrder, dangling, linkGroups, terminals);
    }

    /// <summary>
    /// Has three outcomes: a missing reference gives a plain dangling end, an unresolvable one
    /// gives a dangling end carrying that reference, and a resolved one is unioned with the wire.
    /// </summary>
    private static void Attach(UnionFind graph, TerminalIndex terminals, Dictionary<ElementId, List<NetNode>> wiredPins, List<DanglingEnd> dangling, Page page, Wire wire, WireEnd end, ConnectionRef? reference)
    {
        var at = EndPoint(wire, end);
        if (reference is not { } connection)
        {
            dangling.Add(new DanglingEnd(page.Id, wire.Id, end, at));
            return;
        }

        if (terminals.Resolve(connection) is not { } node)
        {
            dangling.Add(new DanglingEnd(page.Id, wire.Id, end, at, connection));
            return;
        }

        graph.Union(NetNode.ForWire(wire.Id), node);
        // Only pins are tracked further, since bridges join pins and never junctions or arrows.
        if (node.Kind != NetNodeKind.Pin)
        {
            return;
        }

        // A pin is recorded once, however many wire ends reach it.
        if (!wiredPins.TryGetValue(node.ElementId, out var attached))
        {
            wiredPins[node.ElementId] = attached = [];
        }
        // Two wires landing on the same pin still leave one entry, so a bridge does not union the
        // pin twice.
        if (!attached.Contains(node))
        {
            attached.Add(node);
        }
    }

    /// <summary>
    /// Unions the wired pins of every instance bound to a terminal of a bridged group. A group that is
    /// not bridged unions nothing.
    /// </summary>
    private static void UnionBridges(UnionFind graph, Project project, BoundTerminals bound, Dictionary<ElementId, List<NetNode>> wiredPins)
    {
        foreach (var strip in project.TerminalStrips)
        foreach (var group in TerminalBridges.Of(strip))
        {
            if (!group.IsBridged) continue;
            // The strap resets for each group, so two separately bridged groups are not joined to
            // each other here.
            NetNode? strap = null;
            foreach (var terminal in group.Terminals)
            {
                foreach (var instance in bound.On(strip.Id, terminal.Id))
                {
                    // Instances bound to the terminal but with no wired pin are skipped, leaving
                    // them out of the bridged net.
                    if (!wiredPins.TryGetValue(instance, out var pins)) continue;
                    foreach (var node in pins)
                    {
                        // The first pin met becomes the strap and every later pin in the group is
                        // unioned to it.
                        if (strap is { } same) graph.Union(same, node);
                        else strap = node;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For example, arrows A3, A1 and A2 named "X" are sorted to A1, A2, A3, unioned as A1–A2 and
    /// A1–A3, and yield one multi-drop group.
    /// </summary>
    private static List<LinkGroup> UnionLinkGroups(UnionFind graph, List<PageLinkArrow> arrows)
    {
        var named = new Dictionary<string, List<ElementId>>(StringComparer.Ordinal);
        var groups = new List<LinkGroup>();

        foreach (var arrow in arrows)
        {
            // Whitespace-only designations count as anonymous too; the id is kept unchanged on the
            // group.
            if (string.IsNullOrWhiteSpace(arrow.LinkGroupId))
            {
                // An anonymous link reaches only itself; it is reported, never silently bridged.
                groups.Add(new LinkGroup(arrow.LinkGroupId, [arrow.Id]));
                continue;
            }

            if (!named.TryGetValue(arrow.LinkGroupId, out var members))
            {
                named[arrow.LinkGroupId] = members = [];
            }
            members.Add(arrow.Id);
        }

        foreach (var (id, members) in named)
        {
            members.Sort(static (a, b) => string.CompareOrdinal(a.Value, b.Value));
            for (var next = 1; next < members.Count; next++)
            {
                graph.Union(NetNode.ForPageLink(members[0]), NetNode.ForPageLink(members[next]));
            }
            groups.Add(new LinkGroup(id, members));
        }

        // Anonymous groups can share the same blank id, so ties fall back to each group's first
        // arrow id.
        groups.Sort(static (a, b)
            => string.CompareOrdinal(a.Id, b.Id) != 0
                ? string.CompareOrdinal(a.Id, b.Id)
                : string.CompareOrdinal(a.ArrowIds[0].Value, b.ArrowIds[0].Value));
        return groups;
    }

    private static NetSet Assemble(UnionFind graph, List<List<NetNode>> wiringRuns, Dictionary<ElementId, PageId> pageOf, Dictionary<PageId, int> pageOrder, List<DanglingEnd> dangling, List<LinkGroup> linkGroups, TerminalIndex terminals) 
    {
        var members = graph.Components();
        foreach (var net in members)
        {
            net.Sort(NetNodeOrder.Instance);
        }
        // Each component is sorted first, so comparing first nodes gives a stable order and fixes
        // every net's ordinal.
        members.Sort(static (a, b) => NetNodeOrder.Instance.Compare(a[0], b[0]));

        var nets = new List<Net>(members.Count);
        var byNode = new Dictionary<NetNode, Net>();
        var byConductor = new Dictionary<ElementId, Net>();
        for (var index = 0; index < members.Count; index++)
        {
            var nodes = members[index];
            // Ordinals start at 1, so the first net in canonical order prints as N1.
            var net = new Net(new NetId(index + 1), nodes, PagesOf(nodes, pageOf, pageOrder));
            nets.Add(net);
            foreach (var node in nodes)
            {
                byNode[node] = net;
                if (node.Kind != NetNodeKind.Pin)
                {
                    // Pins are left out of this map because every pin of one instance shares the
                    // instance's ElementId.
                    byConductor[node.ElementId] = net;
                }
            }
        }

        // Runs use the same ordering as nets so their order does not depend on union-find
        // internals.
        foreach (var run in wiringRuns)
        {
            run.Sort(NetNodeOrder.Instance);
        }
        wiringRuns.Sort(static (a, b) => NetNodeOrder.Instance.Compare(a[0], b[0]));

        var builtRuns = new List<WiringRun>(wiringRuns.Count);
        var runByNode = new Dictionary<NetNode, WiringRun>();
        foreach (var run in wiringRuns)
        {
            var wiringRun = new WiringRun(run);
            builtRuns.Add(wiringRun);
            foreach (var node in run) runByNode[node] = wiringRun;
        }

        return new NetSet(nets, builtRuns, dangling, linkGroups, byNode, byConductor, runByNode, pageOf, terminals);
    }

    /// <summary>
    /// Collects each distinct page of the members, skipping ids with no recorded page, then sorts
    /// by page rank.
    /// </summary>
    private static List<PageId> PagesOf(List<NetNode> members, Dictionary<ElementId, PageId> pageOf, Dictionary<PageId, int> pageOrder)
    {
        var seen = new HashSet<PageId>();
        var result = new List<PageId>();
        foreach (var node in members)
        {
            if (pageOf.TryGetValue(node.ElementId, out var page) && seen.Add(page))
            {
                result.Add(page);
            }
        }
        result.Sort((a, b) => Order(pageOrder, a).CompareTo(Order(pageOrder, b)));
        return result;
    }

    /// <summary>
    /// A page missing from the ranking sorts after every known page.
    /// </summary>
    private static int Order(Dictionary<PageId, int> pageOrder, PageId page) => pageOrder.TryGetValue(page, out var order) ? order : int.MaxValue;

    /// <summary>
    /// A wire with no vertices reports the origin for both ends; otherwise Start is the first
    /// vertex and End the last.
    /// </summary>
    private static Point2D EndPoint(Wire wire, WireEnd end)
        => wire.Vertices.Count == 0
            ? Point2D.Origin
            : end == WireEnd.Start ? wire.Vertices[0] : wire.Vertices[^1];

    /// <summary>
    /// Instance ids are kept per strip terminal in the order the pages were walked.
    /// </summary>
    private sealed class BoundTerminals
    {
        private readonly Dictionary<(StripId Strip, TerminalId Terminal), List<ElementId>> _byRow = [];

        internal void Add(SymbolInstance instance)
        {
            // Instances without a terminal binding are ignored and can never take part in a
            // bridge.
            if (instance.Terminal is not { } binding)
            {
                return;
            }

            var key = (binding.StripId, binding.TerminalId);
            if (!_byRow.TryGetValue(key, out var members))
            {
                _byRow[key] = members = [];
            }
            members.Add(instance.Id);
        }

        internal IReadOnlyList<ElementId> On(StripId strip, TerminalId terminal)
            => _byRow.TryGetValue((strip, terminal), out var members) ? members : [];
    }
}
