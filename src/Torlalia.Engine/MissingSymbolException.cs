using Torlalia.Core;

namespace Torlalia.Engine;
public sealed class MissingSymbolException : InvalidOperationException
{
    /// <param name="symbolDefId">The id no definition was found for.</param>
    public MissingSymbolException(SymbolDefId symbolDefId)
        : base($"No symbol definition \"{symbolDefId}\" is known.")
        => SymbolDefId = symbolDefId;

    /// <summary>
    /// Id of the symbol definition this exception is raised for.
    /// </summary>
    public SymbolDefId SymbolDefId { get; }
}
