using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// Resolves endpoint references (which identify only an element id) to the
/// concrete <see cref="NetNode"/> the element denotes.
/// </summary>
internal sealed class TerminalIndex
{
    /// <summary>
    /// Holds one kind per element; registering the same element again overwrites its kind.
    /// </summary>
    private readonly Dictionary<ElementId, NetNodeKind> _kinds = new();

    /// <summary>Registers element <paramref name="element"/> as a conductor of kind <paramref name="kind"/>.</summary>
    internal void Add(ElementId element, NetNodeKind kind) => _kinds[element] = kind;

    /// <summary>
    /// Resolves <paramref name="reference"/> to its graph node, or
    /// <see langword="null"/> when the element is unknown or the reference
    /// shape does not match the element (for example a missing pin id).
    /// </summary>
    internal NetNode? Resolve(ConnectionRef reference)
    {
        if (!_kinds.TryGetValue(reference.ElementId, out NetNodeKind kind))
        {
            return null;
        }

        // Pins require a pin id and junctions and page links must have none; any other pairing,
        // including a wire element, resolves to null, so a reference straight to a wire never
        // resolves to a node.
        return (kind, reference.PinId) switch
        {
            (NetNodeKind.Pin, not null) => NetNode.ForPin(reference.ElementId, reference.PinId),
            (NetNodeKind.Junction, null) => NetNode.ForJunction(reference.ElementId),
            (NetNodeKind.PageLink, null) => NetNode.ForPageLink(reference.ElementId),
            _ => null
        };
    }
}
