using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Snapping;

/// <summary>Snaps to wire vertices and to points on wire segments (segment target = closest point on
/// segment).</summary>
public sealed class WireVertexSnap : ISnapProvider
{
    /// <summary>Priority of wire vertices/segments (D5).</summary>
    public const int DefaultPriority = 60;

    /// <summary>Higher priority wins ties; wires outrank only the grid (D5).</summary>
    public int Priority { get; init; } = DefaultPriority;

    public IEnumerable<SnapCandidate> GetCandidates(Point2D cursor, double toleranceMm, SnapContext ctx)
    {
        foreach (Core.Documents.ElementBase element in ctx.Page.Elements)
        {
            if (element is not Core.Documents.Wire wire || ctx.IsExcluded(wire.Id))
            {
                continue;
            }

            IReadOnlyList<Point2D> vertices = wire.Vertices;

            // Vertex targets (D5): while any vertex of this wire is within tolerance of the cursor,
            // only those vertices qualify for this wire.
            bool atVertex = false;
            // Every vertex within tolerance is offered, not only the nearest; the engine picks
            // among them by distance.
            foreach (Point2D vertex in vertices)
            {
                double distance = vertex.DistanceTo(cursor);
                if (distance <= toleranceMm)
                {
                    atVertex = true;
                    yield return new SnapCandidate(vertex, SnapKind.WireVertex, wire.Id, PinId: null, distance);
                }
            }

            // Segment targets only when no vertex is within tolerance — closest point on segment
            // only, NOT a split point.
            if (atVertex)
            {
                continue;
            }

            // A wire with fewer than two vertices has no segments, so this loop does nothing.
            for (int i = 0; i < vertices.Count - 1; i++)
            {
                Point2D closest = Geometry.GeometryMath.ClosestPointOnSegment(cursor, vertices[i], vertices[i + 1]);
                double distance = closest.DistanceTo(cursor);
                if (distance <= toleranceMm)
                {
                    yield return new SnapCandidate(closest, SnapKind.WireSegment, wire.Id, PinId: null, distance);
                }
            }
        }
    }
}
