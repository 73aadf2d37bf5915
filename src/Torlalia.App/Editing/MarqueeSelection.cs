using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;
using Torlalia.Engine.Bounds;

namespace Torlalia.App.Editing;

/// <summary>
///     The rules for a rubber-band selection: which way a drag reads, the box its
///     corners span, and which elements it picks up.
///     <para>
///         Kept apart from the canvas because it is plain geometry. The picture
///         asks these questions, and must get the same answers.
///     </para>
/// </summary>
public static class MarqueeSelection
{
    /// <summary>
    ///     The reading of a drag, taken from where its corners fall.
    ///     <para>
    ///         Only horizontal order counts, so a drag does not jump between
    ///         the two modes when it turns from wider than tall to taller than
    ///         wide.
    ///     </para>
    /// </summary>
    public static MarqueeMode ModeFor(Point2D anchor, Point2D cursor)
    {
        // Dragging right to left crosses; equal X counts as enclose, so a purely vertical drag
        // encloses.
        return cursor.X < anchor.X ? MarqueeMode.Crossing : MarqueeMode.Enclose;
    }

    /// <summary>The strip between the two corners, whichever way it was dragged.</summary>
    public static Rect2D RectFor(Point2D anchor, Point2D cursor)
    {
        // The rectangle is normalised from either corner order, so Right and Bottom are never
        // below X and Y.
        return Rect2D.FromCorners(anchor, cursor);
    }

    /// <summary>
    ///     Every element on the page the band picks up, in page order.
    /// </summary>
    public static IReadOnlyList<ElementId> Hits(PageContext ctx, ElementBoundsRegistry bounds, Rect2D area,
        MarqueeMode mode)
    {
        // Elements are visited in page order, so the result keeps that order and holds each id
        // once.
        var hits = new List<ElementId>();
        foreach (var element in ctx.Page.Elements)
            if (Selects(element, ctx, bounds, area, mode))
                hits.Add(element.Id);

        return hits;
    }

    /// <summary>Whether one element is caught by the band.</summary>
    public static bool Selects(ElementBase element, PageContext ctx, ElementBoundsRegistry bounds,
        Rect2D area, MarqueeMode mode)
    {
        var box = bounds.Of(element, ctx);

        // Enclose needs the whole box inside the band, edges included, with no wire special case.
        if (mode == MarqueeMode.Enclose) return Contains(area, box);

        // The cheap box test comes first; only a wire whose box already overlaps pays for the
        // segment test.
        if (!area.Intersects(box)) return false;

        // A wire's bounds are only its bounding box. In crossing mode a wire
        // run through the middle of a sweep must still be caught, so it has to
        // answer the same way its own hit test does: to where it is drawn, not
        // to the rectangle around it.
        return element is not Wire wire || Touches(wire, area);
    }

    /// <summary>Whether the drawn wire meets the band.</summary>
    public static bool Touches(Wire wire, Rect2D area)
    {
        // A wire with a single vertex is caught only by the corner test, as the segment loop then
        // runs zero times.
        var points = wire.Vertices;

        // A corner inside the band.
        foreach (var point in points)
            if (area.Contains(point))
                return true;

        // Or the band passing between two corners. On an orthogonal wire every
        // corner is elbow-jogged clear of a device, so a wire wandering through
        // the middle of a sweep need not have a single one inside it.
        for (var i = 0; i < points.Count - 1; i++)
            if (SegmentRect.Intersects(points[i], points[i + 1], area))
                return true;

        return false;
    }

    private static bool Contains(Rect2D outer, Rect2D inner)
    {
        // Touching edges count as inside, so a box exactly the band's size is enclosed.
        return inner.X >= outer.X
            && inner.Right <= outer.Right
            && inner.Y >= outer.Y
            && inner.Bottom <= outer.Bottom;
    }
}
