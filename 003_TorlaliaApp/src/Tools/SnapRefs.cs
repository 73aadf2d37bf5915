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
    /// snaps give <c>null</c>, a loose end.
    /// </summary>
    public static ConnectionRef? ConnectionFor(SnapCandidate candidate) => candidate switch
    {
        { Kind: SnapKind.ConnectionPoint, ElementId: { } id, PinId: { } pin } => ConnectionRef.ToPin(id, pin),
        { Kind: SnapKind.Junction, ElementId: { } id } => ConnectionRef.ToJunction(id),
        // A page connector is referenced like a junction: by its id, with no pin.
        { Kind: SnapKind.PageLink, ElementId: { } id } => new ConnectionRef(id, null),
        _ => null,
    };
}
