/*
 * Tests whether segment a→b touches an axis-aligned rectangle. An endpoint inside the rectangle
 * answers at once. Otherwise the segment's parameter range, 0 to 1, is clipped against each of the
 * four edges in turn.
 */
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing;

public static class SegmentRect
{
    public static bool Intersects(Point2D a, Point2D b, Rect2D rect)
    {
        if (rect.Contains(a) || rect.Contains(b))
        {
            return true;
        }

        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        // A segment of zero length with its single point outside the rectangle cannot intersect
        // it.
        if (dx == 0 && dy == 0)
        {
            return false;
        }

        double enter = 0, exit = 1;
        return Clip(-dx, a.X - rect.X, ref enter, ref exit) &&
               Clip(dx, rect.Right - a.X, ref enter, ref exit) &&
               Clip(-dy, a.Y - rect.Y, ref enter, ref exit) &&
               Clip(dy, rect.Bottom - a.Y, ref enter, ref exit);
    }

    /// <summary>
    /// A negative p marks an entering edge and can raise enter; a positive p marks an exit and can
    /// lower it. For a=(0,5), b=(10,5) and a rectangle with X=2, Right=4 that spans y=5: enter
    /// becomes 0.2 and exit becomes 0.4, so they intersect.
    /// </summary>
    private static bool Clip(double p, double q, ref double enter, ref double exit)
    {
        if (p == 0)
        {
            // When the segment is parallel to this edge, it misses unless it lies on the inner
            // side.
            return q >= 0;
        }

        var ratio = q / p;
        if (p < 0)
        {
            if (ratio > exit)
            {
                return false;
            }

            if (ratio > enter)
            {
                enter = ratio;
            }
        }
        else
        {
            if (ratio < enter)
            {
                return false;
            }

            if (ratio < exit)
            {
                exit = ratio;
            }
        }

        return true;
    }
}
