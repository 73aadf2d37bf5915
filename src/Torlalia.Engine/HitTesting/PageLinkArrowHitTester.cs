namespace Torlalia.Engine.HitTesting;

using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Bounds;
using Torlalia.Engine.Geometry;

/// <summary>
/// Hit test for page-link arrows — SPEC §26, §33, §42.
///
/// <para>A page-link arrow has no endpoint handles; the whole arrow is one
/// clickable shape. A candidate produces a
/// <see cref="HitKind.PageLinkArrow"/> hit when the point lies within the
/// tolerance of the arrow's body rectangle — the same rectangle
/// <see cref="PageLinkArrowBounds"/> reports.</para>
/// </summary>
public sealed class PageLinkArrowHitTester : IElementHitTester
{
    public Type ElementType => typeof(PageLinkArrow);

    public IEnumerable<HitResult> Test(ElementBase element, Point2D at, double toleranceMm, PageContext ctx)
    {
        PageLinkArrow link = (PageLinkArrow)element;
        // The rectangle is recomputed from position and direction, so the hit matches the bounds
        // the spatial index uses.
        Rect2D rect = PageLinkArrowBounds.Of(link.Position, link.Direction);
        // The distance is zero anywhere inside the rectangle, so any tolerance of zero or more
        // counts an interior click as a hit.
        double distance = GeometryMath.DistancePointToRect(at, rect);
        if (distance <= toleranceMm)
        {
            yield return new HitResult(link.Id, HitKind.PageLinkArrow, null, distance);
        }
    }
}
