using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Symbols;

/// <summary>
/// <para><see cref="ISymbolLookup"/> over a specific opened
/// <see cref="Project"/> instance: resolves ids against
/// <see cref="Project.EmbeddedSymbols"/>, the project's own copy of its
/// symbol definitions. An unknown id throws
/// <see cref="MissingSymbolException"/>.
/// </para>
/// </summary>
public sealed class EmbeddedSymbolLookup : ISymbolLookup
{
    /// <summary>
    /// Holds the live project, not a snapshot: definitions added to EmbeddedSymbols later are
    /// visible to later Resolve calls.
    /// </summary>
    private readonly Project project;

    public EmbeddedSymbolLookup(Project project)
    {
        this.project = project;
    }

    public SymbolDefinition Resolve(SymbolDefId id)
    {
        // Only the project's embedded definitions are consulted; an id absent there throws even if
        // it exists elsewhere.
        if (!project.EmbeddedSymbols.TryGetValue(id, out SymbolDefinition? definition))
            throw new MissingSymbolException(id);

        return definition;
    }
}
