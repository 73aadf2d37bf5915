using Torlalia.App.Tools;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Snapping;

namespace Torlalia.App.Canvas;

/// <summary>
/// How a dragged wire end re-shapes and re-binds. The far leg follows by <see cref="WireReflow.DragEnd"/>,
/// the same rule <see cref="WireReflow.ForMovedInstance"/> and <see cref="WireReflow.ForMovedJunction"/> run
/// for the wires bound to a moved device or junction, so a grip and a following wire agree on a route.
/// </summary>
public static class WireEndDrag
{
    /// <summary>
    /// The index of the end that <paramref name="atMm"/> names within <paramref name="toleranceMm"/> — <c>0</c>
    /// for <c>Vertices[0]</c>, the last index for the other end, <c>null</c> when it is out of reach of both.
    /// </summary>
    /// <remarks>
    /// A wire shorter than the tolerance presses against both ends at once; the nearer one wins, the start on a
    /// tie. A wire with fewer than two vertices has no end to drag.
    /// </remarks>
    public static int? EndIndexAt(Wire wire, Point2D atMm, double toleranceMm)
    {
        // A single vertex would make both ends the same point, so anything under two counts as
        // endless.
        if (wire.Vertices.Count < 2)
        {
            return null;
        }
        var last = wire.Vertices.Count - 1;
        var start = wire.Vertices[0].DistanceTo(atMm);
        var end = wire.Vertices[last].DistanceTo(atMm);
        // Ties go to the start, so a zero-length wire always reports index 0.
        return Math.Min(start, end) > toleranceMm
            ? null
            : start <= end ? 0 : last;
    }

    /// <summary>
    /// What dropping <paramref name="wire"/>'s end (the start when <paramref name="atStart"/>) on
    /// <paramref name="drop"/> does — the route re-shaped by <see cref="WireReflow.DragEnd"/>, the binding the
    /// drop gives the end, and whether that differs from the one it had.
    /// </summary>
    public static Plan For(Wire wire, bool atStart, SnapCandidate drop)
    {
        ArgumentNullException.ThrowIfNull(wire);

        // The route is copied so the plan never touches the wire's own vertex list until it is
        // applied.
        var route = new List<Point2D>(wire.Vertices);
        WireReflow.DragEnd(route, atStart ? 0 : route.Count - 1, drop.Point);
        // Rebinds compares against the end's old reference, so a drop back on the same pin or
        // junction is no rebind.
        var newRef = SnapRefs.ConnectionFor(drop);
        var previous = atStart ? wire.StartRef : wire.EndRef;
        return new Plan(route, newRef, newRef != previous);
    }

    /// <summary>
    /// The result of a wire-end drag — the route as it stands when the button comes up, the
    /// binding the released end takes (or <c>null</c> where it lands on nothing), and whether that binding
    /// differs from the one it leaves.
    /// </summary>
    public readonly record struct Plan(
        IReadOnlyList<Point2D> Vertices,
        ConnectionRef? NewRef,
        bool Rebinds)
    {
        /// <summary>
        /// The end's position — the point <see cref="WireReflow.DragEnd"/> placed it on.
        /// </summary>
        public Point2D EndAt(bool atStart) => atStart ? Vertices[0] : Vertices[^1];

        /// <summary>
        /// Whether the end had a binding and now lands on nothing.
        /// </summary>
        public bool Detaches => Rebinds && NewRef is null;

        /// <summary>
        /// Whether the planned route equals <paramref name="wire"/>'s current vertices, point for point.
        /// </summary>
        public bool KeepsRoute(Wire wire)
        {
            // A corner that DragEnd inserted changes the count, so the route no longer matches
            // even when both ends sit where they were.
            if (wire.Vertices.Count != Vertices.Count)
            {
                return false;
            }

            for (var i = 0; i < Vertices.Count; i++)
            {
                // Exact equality, not the reflow epsilon: any shift at all counts as a changed
                // route.
                if (wire.Vertices[i] != Vertices[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
