using Torlalia.Core;

namespace Torlalia.Engine;
public sealed class MissingSymbolException : InvalidOperationException
{
    /// <summary>
    /// Id of the symbol definition this exception is raised for.
    /// </summary>
    public SymbolDefId SymbolDefId { get; }
}
