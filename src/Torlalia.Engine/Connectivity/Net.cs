using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// One electrical net, one or more pages deep. <see cref="Nodes"/> is the whole membership — pins,
/// wires, junctions and page-link arrows alike — in canonical order.
/// </summary>
public sealed class Net
{
    private readonly HashSet<ElementId> _conductors;
    private readonly HashSet<PinRef> _pins;

    public NetId Id { get; }

    /// <summary>The first node of <see cref="Nodes"/>.</summary>
    public NetNode Anchor { get; }

    public IReadOnlyList<NetNode> Nodes { get; }
    public IReadOnlyList<PinRef> Pins { get; }
    public IReadOnlyList<ElementId> Wires { get; }
    public IReadOnlyList<ElementId> Junctions { get; }
    public IReadOnlyList<ElementId> PageLinks { get; }

    /// <summary>The pages the net is drawn on, in project order. More than one is a multi-page net.</summary>
    public IReadOnlyList<PageId> Pages { get; }

    public bool SpansPages => Pages.Count > 1;

    internal Net(NetId id, IReadOnlyList<NetNode> orderedNodes, IReadOnlyList<PageId> pages)
    {
        Id = id;
        Nodes = orderedNodes;
        // Callers pass at least one node, already sorted, so the anchor is the lowest node in
        // canonical order.
        Anchor = orderedNodes[0];
        Pages = pages;

        var pins = new List<PinRef>();
        var wires = new List<ElementId>();
        var junctions = new List<ElementId>();
        var links = new List<ElementId>();
        // The split lists keep the canonical order of the nodes, so each list is itself stable
        // between saves.
        foreach (var node in orderedNodes)
        {
            switch (node.Kind)
            {
                case NetNodeKind.Pin: pins.Add(node.AsPin()); break;
                case NetNodeKind.Wire: wires.Add(node.ElementId); break;
                case NetNodeKind.Junction: junctions.Add(node.ElementId); break;
                case NetNodeKind.PageLink: links.Add(node.ElementId); break;
            }
        }
        Pins = pins;
        Wires = wires;
        Junctions = junctions;
        PageLinks = links;

        // Pins are keyed by instance and pin id; the other kinds share one set by element id,
        // since a wire, junction or arrow id names one element.
        _pins = new HashSet<PinRef>(pins);
        _conductors = new HashSet<ElementId>();
        foreach (var conductor in wires) _conductors.Add(conductor);
        foreach (var conductor in junctions) _conductors.Add(conductor);
        foreach (var conductor in links) _conductors.Add(conductor);
    }

    public bool Contains(ElementId conductor) => _conductors.Contains(conductor);

    public bool ContainsPin(ElementId instanceId, string pinId) => _pins.Contains(new PinRef(instanceId, pinId));

    public bool ContainsPin(PinRef pin) => _pins.Contains(pin);

    public override string ToString()
        => $"{Id}: {Pins.Count} pin(s), {Wires.Count} wire(s), {Junctions.Count} junction(s), "
         + $"{PageLinks.Count} link(s) over {Pages.Count} page(s)";
}
