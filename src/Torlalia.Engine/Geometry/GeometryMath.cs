namespace Torlalia.Engine.Geometry;

using Torlalia.Core.Geometry;

/// <summary>
/// Basic 2-D geometry maths, in mm — the distance-to-primitive oracles the
/// pure hit testers (SPEC §42) are built on, and an enclosing-rectangle
/// helper for bounds maths (SPEC §35). Stateless, IO-free, mutation-free;
/// <see cref="double.Hypot"/> guards the distance computations against
/// intermediate overflow.
/// </summary>
public static class GeometryMath
{
    /// <summary>
    /// Nearest point on the closed segment from <paramref name="a"/> to
    /// <paramref name="b"/> to the given query point — clamped to the
    /// segment, so the result always lies on it. A degenerate segment (both
    /// endpoints coincide) yields the shared endpoint, since the projection
    /// parameter is undefined there.
    /// </summary>
    public static Point2D ClosestPointOnSegment(Point2D p, Point2D a, Point2D b)
    {
        double abX = b.X - a.X;
        double abY = b.Y - a.Y;
        double lengthSq = (abX * abX) + (abY * abY);
        // Using "<=" instead of "== 0" also catches a zero-length segment before the division
        // below.
        if (lengthSq <= 0)
        {
            return a;
        }

        // Project p onto the segment's supporting line, then clamp the
        // fraction into [0, 1] so the closest point stays on the segment.
        double t = (((p.X - a.X) * abX) + ((p.Y - a.Y) * abY)) / lengthSq;
        if (t <= 0)
        {
            return a;
        }

        if (t >= 1)
        {
            return b;
        }

        return new Point2D(a.X + (t * abX), a.Y + (t * abY));
    }

    /// <summary>
    /// The distance from a point to a segment (<see cref="ClosestPointOnSegment"/>
    /// then the point-to-point distance).
    /// </summary>
    public static double DistancePointToSegment(Point2D p, Point2D a, Point2D b) =>
        p.DistanceTo(ClosestPointOnSegment(p, a, b));

    /// <summary>
    /// The distance from a point to an axis-aligned rectangle — zero when the
    /// point lies inside or on its boundary, the gap to the nearest edge or
    /// corner otherwise.
    /// </summary>
    public static double DistancePointToRect(Point2D p, Rect2D rect)
    {
        // At most one of the two differences is positive per axis, and the Max with 0 makes both
        // zero inside. For p=(12,3) and rect (0,0,10,5), dx=2 and dy=0, so the distance is 2.
        double dx = Math.Max(Math.Max(rect.X - p.X, 0), p.X - rect.Right);
        double dy = Math.Max(Math.Max(rect.Y - p.Y, 0), p.Y - rect.Bottom);
        return double.Hypot(dx, dy);
    }

    /// <summary>
    /// Axis-aligned bounding rectangle of a point list (at least one point;
    /// an empty list is a programmer error and throws).
    /// </summary>
    public static Rect2D EnclosingRect(IReadOnlyList<Point2D> points)
    {
        if (points.Count == 0)
        {
            throw new ArgumentException("Cannot compute an enclosing rectangle for zero points.", nameof(points));
        }

        // Starting from the infinities lets the first point set all four extremes. A single point
        // gives a rectangle of width and height zero.
        double xMin = double.PositiveInfinity;
        double yMin = double.PositiveInfinity;
        double xMax = double.NegativeInfinity;
        double yMax = double.NegativeInfinity;
        for (int i = 0; i < points.Count; i++)
        {
            Point2D p = points[i];
            if (p.X < xMin) xMin = p.X;
            if (p.X > xMax) xMax = p.X;
            if (p.Y < yMin) yMin = p.Y;
            if (p.Y > yMax) yMax = p.Y;
        }

        return new Rect2D(xMin, yMin, xMax - xMin, yMax - yMin);
    }
}
