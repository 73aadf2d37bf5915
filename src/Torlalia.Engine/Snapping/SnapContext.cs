using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Snapping;

/// <summary>Everything one snap query needs: the page being targeted, the resolver context (project +
/// page + library), the effective grid, and the set of element ids to exclude.</summary>
/// <param name="Context">The page context the query resolves symbols against.</param>
/// <param name="Excluded">Element ids whose targets are ignored — used while dragging a symbol so it
/// does not snap to itself.</param>
public sealed class SnapContext(PageContext context, IReadOnlySet<ElementId>? excluded = null)
{
    /// <summary>An empty exclusion set, shared across queries that exclude nothing.</summary>
    private static readonly HashSet<ElementId> None = [];

    /// <summary>The page context the query resolves symbols against.</summary>
    public PageContext Context { get; } = context;

    /// <summary>The project being targeted.</summary>
    public Project Project => Context.Project;

    /// <summary>The page being targeted; the only page that is snappable in v1 (single page only).</summary>
    public Page Page => Context.Page;

    /// <summary>The effective grid (mm) the <see cref="GridSnap"/> provider quantizes to.</summary>
    public double BaseGridMm => Context.BaseGridMm;

    /// <summary>Element ids excluded from snapping ("snap to anything but the dragged symbol").</summary>
    public IReadOnlySet<ElementId> Excluded { get; } = excluded ?? None;

    /// <summary>Whether <paramref name="id"/> is excluded from snapping.</summary>
    public bool IsExcluded(ElementId id) => Excluded.Contains(id);

    /// <summary>Resolves a symbol def through the page context.</summary>
    public SymbolDefinition ResolveSymbol(Core.SymbolDefId id) => Context.ResolveSymbol(id);
}
