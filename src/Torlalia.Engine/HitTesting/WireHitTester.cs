namespace Torlalia.Engine.HitTesting;

using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

/// <summary>
/// Hit test for wires — SPEC §26, §39, §42.
///
/// <para>The wire's polyline (vertices → segments) is measured against the
/// click point; a hit is reported when the nearest segment lies within the
/// tolerance. An empty polyline yields no hit (nothing to click); a
/// single-vertex polyline is measured to its vertex.</para>
/// </summary>
public sealed class WireHitTester : IElementHitTester
{
    public Type ElementType => typeof(Wire);

    public IEnumerable<HitResult> Test(ElementBase element, Point2D at, double toleranceMm, PageContext ctx)
    {
        Wire wire = (Wire)element;
        // An empty wire returns infinity, which never passes the "<=" test whatever the tolerance
        // is, so it yields no hit.
        double distance = NearestDistance(wire, at);
        if (distance <= toleranceMm)
        {
            yield return new HitResult(wire.Id, HitKind.Wire, null, distance);
        }
    }

    /// <summary>
    /// Distance from a point to a wire's polyline, mm — the minimum over its
    /// segments. A degenerate (empty) polyline measures
    /// <see cref="double.PositiveInfinity"/>, a single-vertex polyline the
    /// point-to-vertex distance.
    /// </summary>
    public static double NearestDistance(Wire wire, Point2D at)
    {
        IReadOnlyList<Point2D> vertices = wire.Vertices;
        if (vertices.Count == 0)
        {
            return double.PositiveInfinity;
        }

        // A single vertex has no segments, so the segment loop would leave best at infinity; this
        // case measures straight to the vertex.
        if (vertices.Count == 1)
        {
            return vertices[0].DistanceTo(at);
        }

        double best = double.PositiveInfinity;
        // The loop stops one short because each step pairs vertex i with i+1. With n vertices
        // there are n-1 segments, and the wire is never closed back to its first vertex.
        for (int i = 0; i < vertices.Count - 1; i++)
        {
            double distance = Geometry.GeometryMath.DistancePointToSegment(at, vertices[i], vertices[i + 1]);
            if (distance < best)
            {
                best = distance;
            }
        }

        return best;
    }
}
