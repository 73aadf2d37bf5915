namespace Torlalia.Engine.HitTesting;

using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Bounds;
using Torlalia.Engine.Geometry;

/// <summary>
/// Hit test for location outlines and their border — SPEC §26, §34, §42.
///
/// <para>Outlines have no text label, no fill, no handles; only the border
/// line can be clicked. The border is traced as the four segments of the
/// outline's rectangle (the same rectangle corners
/// <see cref="LocationOutlineBounds"/> derives, in order); a candidate
/// produces a <see cref="HitKind.LocationOutline"/> hit when the distance to
/// the nearest segment is within the tolerance.</para>
/// </summary>
public sealed class LocationOutlineHitTester : IElementHitTester
{
    public Type ElementType => typeof(LocationOutline);

    public IEnumerable<HitResult> Test(ElementBase element, Point2D at, double toleranceMm, PageContext ctx)
    {
        LocationOutline outline = (LocationOutline)element;
        // Only the border is measured. A click inside a large outline, away from its edges,
        // produces no hit.
        double distance = BorderDistance(outline.Bounds, at);
        if (distance <= toleranceMm)
        {
            yield return new HitResult(outline.Id, HitKind.LocationOutline, null, distance);
        }
    }

    // The border rectangle traced as closed segments.
    private static double BorderDistance(Rect2D rect, Point2D at)
    {
        Point2D topLeft = new(rect.X, rect.Y);
        Point2D topRight = new(rect.Right, rect.Y);
        Point2D bottomRight = new(rect.Right, rect.Bottom);
        Point2D bottomLeft = new(rect.X, rect.Bottom);

        // Taking the minimum over the four edges gives the distance to the closed outline. Corners
        // are counted by two edges, which does not change the minimum.
        return Math.Min(
            Math.Min(
                GeometryMath.DistancePointToSegment(at, topLeft, topRight),
                GeometryMath.DistancePointToSegment(at, topRight, bottomRight)),
            Math.Min(
                GeometryMath.DistancePointToSegment(at, bottomRight, bottomLeft),
                GeometryMath.DistancePointToSegment(at, bottomLeft, topLeft)));
    }
}
