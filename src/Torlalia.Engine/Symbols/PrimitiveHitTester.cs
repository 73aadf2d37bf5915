using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Geometry;

namespace Torlalia.Engine.Symbols;

/// <summary>
/// Hit testing over primitive arrays (D13): find which primitive of a symbol graphics array a point
/// touches, so groups hit as whole symbols while a pure primitive array also gives sub-element hit
/// targets. Unlike the element hit testers (which work on properties / geometry records) this
/// operates directly on <see cref="GraphicPrimitive"/> arrays — for library previews and the symbol
/// editor.
/// </summary>
public static class PrimitiveHitTester
{
    /// <summary>
    /// Tie window for HitTest: a later primitive whose distance is within this of the current best
    /// still replaces it.
    /// </summary>
    private const double TieEpsilonMm = 1e-9;

    /// <summary>
    /// Index of the primitive of <paramref name="graphics"/> nearest to <paramref name="at"/> whose
    /// distance is within <paramref name="tolMm"/>, or <c>null</c> when nothing is within tolerance.
    /// Ties (within 1 nm) go to the later primitive.
    /// </summary>
    public static int? HitTest(IReadOnlyList<GraphicPrimitive> graphics, Point2D at, double tolMm)
    {
        ArgumentNullException.ThrowIfNull(graphics);
        // Zero tolerance is allowed and hits only a point on an outline or inside a filled shape.
        ArgumentOutOfRangeException.ThrowIfNegative(tolMm);

        int? bestIndex = null;
        double best = double.PositiveInfinity;
        for (int i = 0; i < graphics.Count; i++)
        {
            double distance = DistanceTo(graphics[i], at);
            // The epsilon lets a later primitive take an exact or near tie, so when shapes overlap
            // the one listed later wins; best keeps the true minimum below.
            if (distance <= tolMm && distance <= best + TieEpsilonMm)
            {
                // Min keeps best from creeping upward when a tie within the epsilon is slightly
                // farther, so ties never chain toward larger distances.
                best = Math.Min(best, distance);
                bestIndex = i;
            }
        }

        return bestIndex;
    }

    /// <summary>Distance from <paramref name="at"/> to a primitive's hit region; 0 when the primitive is
    /// filled and the point lies inside its outline.</summary>
    public static double DistanceTo(GraphicPrimitive primitive, Point2D at)
    {
        ArgumentNullException.ThrowIfNull(primitive);

        return primitive switch
        {
            LinePrimitive line => GeometryMath.DistancePointToSegment(at, line.A, line.B),
            RectPrimitive rect => rect.Fill && rect.Rect.Contains(at) ? 0 : OutlineDistance(rect.Rect, at),
            CirclePrimitive circle => circle.Fill && at.DistanceTo(circle.Centre) <= circle.Radius
                ? 0
                : Math.Abs(at.DistanceTo(circle.Centre) - circle.Radius),
            ArcPrimitive arc => arc.Fill && SegmentContains(arc, at) ? 0 : ArcDistance(arc, at),
            PolylinePrimitive polyline => polyline.Fill && RingContains(polyline.Points, at)
                ? 0
                : PolylineDistance(polyline, at),
            TextPrimitive text => GeometryMath.DistancePointToRect(at, SymbolBounds.TextBox(text)),
            _ => double.PositiveInfinity,
        };
    }

    private static double OutlineDistance(Rect2D rect, Point2D at)
    {
        Point2D topLeft = new(rect.X, rect.Y);
        Point2D topRight = new(rect.Right, rect.Y);
        Point2D bottomRight = new(rect.Right, rect.Bottom);
        Point2D bottomLeft = new(rect.X, rect.Bottom);

        return Math.Min(
            Math.Min(GeometryMath.DistancePointToSegment(at, topLeft, topRight), GeometryMath.DistancePointToSegment(at, topRight, bottomRight)),
            Math.Min(GeometryMath.DistancePointToSegment(at, bottomRight, bottomLeft), GeometryMath.DistancePointToSegment(at, bottomLeft, topLeft)));
    }

    private static double PolylineDistance(PolylinePrimitive polyline, Point2D at)
    {
        // An empty polyline can never be hit.
        if (polyline.Points.Count == 0)
        {
            return double.PositiveInfinity;
        }

        // One point has no segment, so the distance is to that point alone.
        if (polyline.Points.Count == 1)
        {
            return at.DistanceTo(polyline.Points[0]);
        }

        double best = double.PositiveInfinity;
        for (int i = 1; i < polyline.Points.Count; i++)
        {
            best = Math.Min(best, GeometryMath.DistancePointToSegment(at, polyline.Points[i - 1], polyline.Points[i]));
        }

        // Only a filled polyline of three or more points is closed; an open one has no segment
        // back to the start.
        if (polyline.Fill && polyline.Points.Count > 2)
        {
            best = Math.Min(best, GeometryMath.DistancePointToSegment(at, polyline.Points[^1], polyline.Points[0]));
        }

        return best;
    }

    private static double ArcDistance(ArcPrimitive arc, Point2D at)
    {
        double radial = Math.Abs(at.DistanceTo(arc.Centre) - arc.Radius);
        // Angles are normalised to [0, 360) in degrees so that arcs crossing 0° compare correctly;
        // for example 350° start with sweep 20 covers 5° as offset 15.
        double angle = Normalize(Math.Atan2(at.Y - arc.Centre.Y, at.X - arc.Centre.X) * 180.0 / Math.PI);
        double offset = Normalize(angle - arc.StartDeg);
        // A negative sweep runs clockwise, so the offset is measured backward from the start
        // instead.
        bool inAngularRange = arc.SweepDeg >= 0
            ? offset <= arc.SweepDeg
            : Normalize(arc.StartDeg - angle) <= -arc.SweepDeg;

        if (inAngularRange)
        {
            return radial;
        }

        // Outside the sweep, the nearest part of the arc is one of its two end points.
        return Math.Min(at.DistanceTo(PointAt(arc, arc.StartDeg)), at.DistanceTo(PointAt(arc, arc.StartDeg + arc.SweepDeg)));
    }

    private static bool SegmentContains(ArcPrimitive arc, Point2D at)
    {
        // A point beyond the radius is outside whatever the sweep.
        if (at.DistanceTo(arc.Centre) > arc.Radius)
        {
            return false;
        }

        double sweep = Math.Abs(arc.SweepDeg);
        if (sweep <= 0)
        {
            return false;
        }

        // A full or larger sweep fills the whole disc.
        if (sweep >= 360)
        {
            return true;
        }

        // Chord-side test against the mid-sweep point: the point is in the swept sector iff it lies on
        // the same side of the chord as the mid-sweep point (degenerate sweeps count as inside).
        Point2D from = PointAt(arc, arc.StartDeg);
        Point2D to = PointAt(arc, arc.StartDeg + arc.SweepDeg);
        Point2D mid = PointAt(arc, arc.StartDeg + arc.SweepDeg / 2.0);
        double reference = SideOf(from, to, mid);
        // Zero on either side counts as inside, so points on the chord are included.
        return SideOf(from, to, at) * reference >= 0;
    }

    private static double SideOf(Point2D a, Point2D b, Point2D p)
        => (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);

    private static bool RingContains(IReadOnlyList<Point2D> points, Point2D at)
    {
        if (points.Count < 3)
        {
            return false;
        }

        // Even-odd ray cast, treating the point list as a closed ring.
        bool inside = false;
        // j trails i by one around the ring, so the last point pairs with the first and closes the
        // ring.
        for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
        {
            Point2D a = points[i];
            Point2D b = points[j];
            // The strict/non-strict Y comparison counts a vertex on the ray once and skips
            // horizontal edges, which also avoids dividing by zero.
            bool crosses = (a.Y > at.Y) != (b.Y > at.Y)
                && at.X < (b.X - a.X) * (at.Y - a.Y) / (b.Y - a.Y) + a.X;
            if (crosses)
            {
                inside = !inside;
            }
        }

        return inside;
    }

    private static double Normalize(double degrees)
    {
        double wrapped = degrees % 360.0;
        return wrapped < 0 ? wrapped + 360.0 : wrapped;
    }

    private static Point2D PointAt(ArcPrimitive arc, double degrees)
    {
        double radians = degrees * Math.PI / 180.0;
        return new Point2D(arc.Centre.X + arc.Radius * Math.Cos(radians), arc.Centre.Y + arc.Radius * Math.Sin(radians));
    }
}
