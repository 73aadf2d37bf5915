/*
 * Contract that resolves a symbol definition from its identifier.
 */
using Torlalia.Core;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Symbols;

public interface ISymbolLookup
{
    SymbolDefinition Resolve(SymbolDefId id);
}
