/*
 * Bundles a project, one of its pages and a symbol lookup for page-level work, and hands symbol
 * resolution to that lookup.
 */
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Symbols;

namespace Torlalia.Engine;

public sealed class PageContext
{
    /// <summary>
    /// Uses an EmbeddedSymbolLookup built over the same project.
    /// </summary>
    public PageContext(Project project, Page page)
        : this(project, page, new EmbeddedSymbolLookup(project))
    {
    }

    public PageContext(Project project,
                           Page page,
                           ISymbolLookup symbols)
    {
        Project = project;
        Page = page;
        Symbols = symbols;
    }

    public Project Project { get; }
    public Page Page { get; }
    public ISymbolLookup Symbols { get; }

    /// <summary>
    /// Read from the project settings on every access rather than stored.
    /// </summary>
    public double BaseGridMm => Project.Settings.BaseGridMm;

    public SymbolDefinition ResolveSymbol(SymbolDefId id)
        => Symbols.Resolve(id);
}
