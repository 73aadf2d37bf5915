using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Symbols;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// The connectivity engine (§5.2 item 4): answers "what is this attached to?" for the editor — which
/// net a pin or a wire belongs to, who answers at a cross-reference jump (§7.10) and what is dangling
/// after a drag (§6.1). Everything is derived: the nets are recomputed from the project on the next
/// query after a change, never persisted.
/// </summary>
public sealed class ConnectivityEngine : IDisposable
{
    private readonly DocumentChangeBus _changes;
    private readonly ISymbolLookup _symbols;

    /// <summary>Derived from the project on the first query after construction or a change.</summary>
    private NetSet? _nets;

    /// <summary>Per-page unconnected-pin lists — derived, never persisted.</summary>
    private Dictionary<PageId, IReadOnlyList<UnconnectedPin>>? _unconnected;

    /// <param name="project">The project to derive from. Must be the project the bus signals.</param>
    /// <param name="changes">The project's change bus.</param>
    public ConnectivityEngine(Project project, DocumentChangeBus changes)
        : this(project, changes, new EmbeddedSymbolLookup(project))
    {
    }

    /// <remarks>Lets a caller that already holds the shared <see cref="ISymbolLookup"/> — the editor
    /// does, the renderers use the same one — keep sole ownership of it, instead of every engine
    /// building its own over the same project.</remarks>
    public ConnectivityEngine(Project project, DocumentChangeBus changes, ISymbolLookup symbols)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(changes);
        ArgumentNullException.ThrowIfNull(symbols);

        Project = project;
        _changes = changes;
        _symbols = symbols;
        _changes.Changed += OnDocumentChanged;
    }

    /// <summary>The project the engine derives from.</summary>
    public Project Project { get; }

    /// <summary>
    /// Every net with its members, in order (§6.7 "a property snapshot per net") — derived, so like
    /// the lookups below it rides the cache and the change signal; a structural change recomputes
    /// just like a point lookup, never per render pass.
    /// </summary>
    public IReadOnlyList<Net> Nets() => Current().Nets;

    /// <summary>
    /// The wiring runs — the views' spine (§6.7): every electrical connection pin, grouping rule
    /// applied.
    /// </summary>
    public IReadOnlyList<WiringRun> WiringRuns() => Current().WiringRuns;

    /// <summary>Which net a wire or junction belongs to, or null if the id is not one (§6.7) — the
    /// editor's click-to-halo and per-net tint both resolve through this one lookup.</summary>
    public Net? NetOf(ElementId wireOrJunction) => Current().NetOf(wireOrJunction);

    /// <summary>Which net a pin belongs to, or null if it is unconnected (§6.4).</summary>
    public Net? NetOfPin(ElementId instanceId, string pinId) => Current().NetOfPin(instanceId, pinId);

    /// <summary>
    /// Which net a pin belongs to — the typed form of <see cref="NetOfPin(ElementId,string)"/>, for
    /// a caller that already holds a pin's identity (the renderer's current net per pin, §7.1.6's
    /// per-pin rule). Null if the pin is unconnected.
    /// </summary>
    public Net? NetOfPin(PinRef pin) => Current().NetOfPin(pin);

    /// <summary>Which wiring run a pin belongs to — its net's run (§6.7), or null.</summary>
    public WiringRun? WiringRunOfPin(ElementId instanceId, string pinId) => Current().WiringRunOfPin(instanceId, pinId);

    /// <summary>
    /// Typed form of <see cref="WiringRunOfPin(ElementId,string)"/> — the editor's voltage-tier
    /// admittance rule (§7.1.14) starts from exactly such a pin, a wire's endpoint.
    /// </summary>
    public WiringRun? WiringRunOfPin(PinRef pin) => Current().WiringRunOfPin(pin);

    /// <summary>Which net a connection reference touches, or null if it touches none (§6.4, §7.10).</summary>
    public Net? NetOf(ConnectionRef reference) => Current().NetOf(reference);

    /// <summary>Whether a connection reference is absent or touches no net (§6.1).</summary>
    public bool IsDangling(ConnectionRef? reference) => Current().IsDangling(reference);

    /// <summary>
    /// Every dangling pin-level endpoint, per page in page order then element order — the
    /// editor's read model for §7.1.4's non-modal tint after a drag or paste (§6.1).
    /// </summary>
    public IReadOnlyList<DanglingEnd> DanglingEnds() => Current().DanglingEnds;

    /// <summary><see cref="DanglingEnds"/> narrowed to one page — the page a renderer paints tints on.</summary>
    public IReadOnlyList<DanglingEnd> DanglingEndsOn(Page page)
    {
        ArgumentNullException.ThrowIfNull(page);
        return Current().DanglingEndsOn(page.Id);
    }

    /// <summary>
    /// The link groups (§7.4) — nets decorated by a link-display (§13.6), derived with the rest of
    /// the net set.
    /// </summary>
    public IReadOnlyList<LinkGroup> LinkGroups() => Current().LinkGroups;

    /// <summary>Which page holds an element — a wire, junction or instance — or null if the id is
    /// in no page. Served by the net set's per-rebuild index (§6.4.4), so it joins the cache and the
    /// change signal with every other lookup: a structural mutation invalidates it too, never a render.</summary>
    public PageId? PageOf(ElementId element) => Current().PageOf(element);

    /// <summary>
    /// Every unconnected pin on a page (§6.10, case 5) — an instance's pin with no net at it. The
    /// electrical-rule check groups these by terminal reference — one diagnostic per message — and an
    /// exporter reports them flat; this answer stays raw and complete.
    /// </summary>
    public IReadOnlyList<UnconnectedPin> UnconnectedPinsOn(Page page)
    {
        ArgumentNullException.ThrowIfNull(page);

        // The unconnected-pin map is filled page by page on demand, so a page never viewed is
        // never scanned.
        _unconnected ??= new Dictionary<PageId, IReadOnlyList<UnconnectedPin>>();
        if (_unconnected.TryGetValue(page.Id, out var cached))
        {
            return cached;
        }

        // Each page's list is cached separately but computed from the shared net set, and both are
        // dropped together in Invalidate.
        return _unconnected[page.Id] = Scan(page);
    }

    /// <summary>Forces a recompute on the next lookup, for callers that know a symbol, device or
    /// project setting changed behind the project's back (those signal no change of their own). The
    /// derived per-page unconnected-pin map rides the same discard: it reads the symbol behaviour's pins.</summary>
    public void Invalidate()
    {
        // Both caches must be cleared together: a stale per-page list read against a fresh net set
        // would report pins by the old connectivity.
        _nets = null;
        _unconnected = null;
    }

    /// <summary>Stops observing the change bus — dispose a view's engine when the view closes, so a
    /// closed view is no observer and no observer keeps a view's engine alive.</summary>
    public void Dispose() => _changes.Changed -= OnDocumentChanged;

    private void OnDocumentChanged(DocumentChange change) => Invalidate();

    /// <summary>
    /// Building the net set scans the whole project, so every lookup shares this one instance until
    /// the next change or Invalidate.
    /// </summary>
    private NetSet Current() => _nets ??= NetBuilder.Build(Project);

    /// <summary>
    /// One page's sweep — resolved and pin-transformed once per instance, then one net probe per pin.
    /// </summary>
    private IReadOnlyList<UnconnectedPin> Scan(Page page)
    {
        // The net set is fetched once before the sweep so every pin on the page is probed against
        // the same derivation.
        var nets = Current();
        var found = new List<UnconnectedPin>();

        foreach (var element in page.Elements)
        {
            if (element is not SymbolInstance instance)
            {
                continue;
            }

            // Pins come from the resolved symbol definition rather than the instance, so a
            // definition change is only seen after Invalidate.
            foreach (var pin in _symbols.Resolve(instance.SymbolDefId).Pins)
            {
                if (nets.NetOfPin(instance.Id, pin.Id) is null)
                {
                    found.Add(new UnconnectedPin(
                        page.Id, new PinRef(instance.Id, pin.Id), pin.Label, instance.Placement.Apply(pin.At)));
                }
            }
        }

        return found;
    }
}
