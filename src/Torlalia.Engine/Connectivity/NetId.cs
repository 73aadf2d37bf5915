using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// The number of a net, shown as <c>N</c> followed by its ordinal.
/// </summary>
public readonly record struct NetId(int Ordinal)
{
    /// <summary>
    /// Ordinal 7 prints as N7.
    /// </summary>
    public override string ToString() => $"N{Ordinal}";
}
