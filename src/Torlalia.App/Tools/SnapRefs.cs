using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Engine.Snapping;

namespace Torlalia.App.Tools;

/// <summary>
/// What a wire end binds to when it lands on a snap target.
/// </summary>
public static class SnapRefs
{
    /// <summary>
    /// A pin, a junction or a page connector gives its connection; grid, wire vertex and wire segment
    /// snaps give <c>null</c> (<see cref="Bind"/> splits a wire there).
    /// </summary>
    public static ConnectionRef? ConnectionFor(SnapCandidate candidate) => candidate switch
    {
        { Kind: SnapKind.ConnectionPoint, ElementId: { } id, PinId: { } pin } => ConnectionRef.ToPin(id, pin),
        { Kind: SnapKind.Junction, ElementId: { } id } => ConnectionRef.ToJunction(id),
        // A page connector is referenced like a junction: by its id, with no pin.
        { Kind: SnapKind.PageLink, ElementId: { } id } => new ConnectionRef(id, null),
        _ => null,
    };

    /// <summary>Whether a wire end that lands on <paramref name="candidate"/> binds there.</summary>
    public static bool Binds(Page page, SnapCandidate candidate) =>
        ConnectionFor(candidate) is not null || WireToSplit(page, candidate) is not null;

    /// <summary>
    /// Binds a wire end: to the connection the snap gives, or, on another wire's segment or interior vertex, to
    /// a junction that splits that wire there. The split runs on <paramref name="stack"/>, inside the caller's
    /// undo step.
    /// </summary>
    public static ConnectionRef? Bind(CommandStack stack, Page page, SnapCandidate candidate)
    {
        if (WireToSplit(page, candidate) is not { } wire)
        {
            return ConnectionFor(candidate);
        }
        var split = new SplitWireCommand(page.Id, wire.Id, candidate.Point);
        stack.Execute(split);
        return ConnectionRef.ToJunction(split.JunctionId);
    }

    // A wire's own two ends are not inside it: a split there would leave a wire of one point.
    private static Wire? WireToSplit(Page page, SnapCandidate candidate) =>
        candidate is { Kind: SnapKind.WireSegment or SnapKind.WireVertex, ElementId: { } id }
        && page.FindElement(id) is Wire wire
        && candidate.Point != wire.Vertices[0] && candidate.Point != wire.Vertices[^1]
            ? wire
            : null;
}
