using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// An immutable view of every connected component of a document's wiring
/// graph.
/// </summary>
public sealed class NetSet
{
    /// <summary>
    /// Keyed by graph node, so pins are looked up by instance and pin id together; wires, junctions
    /// and arrows appear here too under their own node kinds.
    /// </summary>
    private readonly Dictionary<NetNode, Net> _byNode;
    /// <summary>
    /// Keyed by bare element id, which is enough for wires, junctions and arrows because each
    /// carries at most one node.
    /// </summary>
    private readonly Dictionary<ElementId, Net> _byConductor;
    private readonly Dictionary<NetNode, WiringRun> _runByNode;
    /// <summary>
    /// An element missing from this map makes PageOf return null rather than throw.
    /// </summary>
    private readonly Dictionary<ElementId, PageId> _pageOf;
    private readonly TerminalIndex _terminals;
    private readonly Dictionary<PageId, IReadOnlyList<DanglingEnd>> _danglingByPage;

    /// <summary>
    /// The dictionaries are stored, not copied, so the builder must not mutate them after handing
    /// them over or the set stops being immutable.
    /// </summary>
    internal NetSet(
        IReadOnlyList<Net> nets,
        IReadOnlyList<WiringRun> wiringRuns,
        IReadOnlyList<DanglingEnd> danglingEnds,
        IReadOnlyList<LinkGroup> linkGroups,
        Dictionary<NetNode, Net> byNode,
        Dictionary<ElementId, Net> byConductor,
        Dictionary<NetNode, WiringRun> runByNode,
        Dictionary<ElementId, PageId> pageOf,
        TerminalIndex terminals)
    {
        Nets = nets;
        WiringRuns = wiringRuns;
        DanglingEnds = danglingEnds;
        LinkGroups = linkGroups;
        _byNode = byNode;
        _byConductor = byConductor;
        _runByNode = runByNode;
        _pageOf = pageOf;
        _terminals = terminals;
        // Dangling ends are grouped once here so DanglingEndsOn is a single lookup; each page
        // keeps the order the ends had in the input list.
        _danglingByPage = danglingEnds
            .GroupBy(end => end.PageId)
            .ToDictionary(group => group.Key, group => (IReadOnlyList<DanglingEnd>)group.ToArray());
    }

    /// <summary>Every net of the document.</summary>
    public IReadOnlyList<Net> Nets { get; }

    /// <summary>Every wiring run of the document.</summary>
    public IReadOnlyList<WiringRun> WiringRuns { get; }

    /// <summary>Every dangling end of the document.</summary>
    public IReadOnlyList<DanglingEnd> DanglingEnds { get; }

    /// <summary>Every page link group of the document.</summary>
    public IReadOnlyList<LinkGroup> LinkGroups { get; }

    /// <summary>Returns the net carried by <paramref name="conductor"/> (a wire, junction or page-link arrow), or <see langword="null"/>.</summary>
    public Net? NetOf(ElementId conductor) =>
        _byConductor.GetValueOrDefault(conductor);

    /// <summary>
    /// Returns the net at pin <paramref name="pinId"/> of instance
    /// <paramref name="instanceId"/>, or <see langword="null"/> when that pin
    /// is not connected.
    /// </summary>
    public Net? NetOfPin(ElementId instanceId, string pinId) =>
        _byNode.GetValueOrDefault(NetNode.ForPin(instanceId, pinId));

    /// <summary>
    /// Returns the net at pin <paramref name="pin"/>, or <see langword="null"/>
    /// when that pin is not connected.
    /// </summary>
    public Net? NetOfPin(PinRef pin) => _byNode.GetValueOrDefault(NetNode.ForPin(pin));

    /// <summary>Returns the net containing graph node <paramref name="node"/>, or <see langword="null"/>.</summary>
    public Net? NetOf(NetNode node) => _byNode.GetValueOrDefault(node);

    /// <summary>
    /// Returns the wiring run carried by the pin <paramref name="pin"/>, or
    /// <see langword="null"/> when the pin is not wired.
    /// </summary>
    public WiringRun? WiringRunOfPin(PinRef pin) =>
        _runByNode.GetValueOrDefault(NetNode.ForPin(pin));

    /// <summary>
    /// Returns the wiring run carried by pin <paramref name="pinId"/> of
    /// instance <paramref name="instanceId"/>, or <see langword="null"/>.
    /// </summary>
    public WiringRun? WiringRunOfPin(ElementId instanceId, string pinId) =>
        _runByNode.GetValueOrDefault(NetNode.ForPin(instanceId, pinId));

    /// <summary>Returns the wiring run containing graph node <paramref name="node"/>, or <see langword="null"/>.</summary>
    public WiringRun? WiringRunOf(NetNode node) => _runByNode.GetValueOrDefault(node);

    /// <summary>
    /// Returns the net of the element a <see cref="ConnectionRef"/> refers to,
    /// or <see langword="null"/> when the reference points at an element that
    /// cannot be connected.
    /// </summary>
    public Net? NetOf(ConnectionRef reference)
    {
        // Resolve returns null for unknown elements and for references whose shape does not fit
        // the element kind, such as a pin reference without a pin id; both read as no net.
        NetNode? node = _terminals.Resolve(reference);
        return node is null ? null : NetOf(node.Value);
    }

    /// <summary>
    /// Returns <see langword="true"/> when <paramref name="reference"/> is
    /// <see langword="null"/> or points at an element that cannot be
    /// connected (a missing or empty reference).
    /// </summary>
    public bool IsDangling(ConnectionRef? reference) =>
        reference is not { } value || _terminals.Resolve(value) is null;

    /// <summary>Returns the page an element lies on, or <see langword="null"/> when unknown.</summary>
    public PageId? PageOf(ElementId element) =>
        _pageOf.TryGetValue(element, out PageId page) ? page : null;

    /// <summary>Returns the dangling ends recorded on <paramref name="page"/> (empty when none).</summary>
    public IReadOnlyList<DanglingEnd> DanglingEndsOn(PageId page) =>
        _danglingByPage.GetValueOrDefault(page, Array.Empty<DanglingEnd>());

    /// <summary>An empty net set; returned for a document without pages.</summary>
    public static NetSet Empty { get; } = new(
        Array.Empty<Net>(),
        Array.Empty<WiringRun>(),
        Array.Empty<DanglingEnd>(),
        Array.Empty<LinkGroup>(),
        new Dictionary<NetNode, Net>(),
        new Dictionary<ElementId, Net>(),
        new Dictionary<NetNode, WiringRun>(),
        new Dictionary<ElementId, PageId>(),
        new TerminalIndex());
}
