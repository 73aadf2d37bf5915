using Torlalia.Core;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Symbols;

/// <summary>
/// <see cref="ISymbolLookup"/> over a fixed list of <see cref="SymbolDefinition"/>s,
/// keyed by <see cref="SymbolDefinition.Id"/>. An unknown id throws
/// <see cref="MissingSymbolException"/>.
/// </summary>
public sealed class DictionarySymbolLookup : ISymbolLookup
{
    private readonly Dictionary<SymbolDefId, SymbolDefinition> _definitions;

    public DictionarySymbolLookup(IEnumerable<SymbolDefinition> definitions)
    {
        // ToDictionary throws on two definitions with the same Id, so duplicates fail at
        // construction rather than at lookup.
        _definitions = definitions.ToDictionary(static definition => definition.Id);
    }

    public SymbolDefinition Resolve(SymbolDefId id)
    {
        // Misses throw instead of returning null, so callers never receive a null definition.
        if (!_definitions.TryGetValue(id, out SymbolDefinition? definition))
            throw new MissingSymbolException(id);

        return definition;
    }
}
