using System;
using System.Collections.Generic;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.ElementRenderers;

/// <summary>
/// Renders a <see cref="PageLinkArrow"/>: the arrow outline as an open polyline in the Wire colour, and the link
/// group number beside it, clear of the arrow. <see cref="OutlineAt"/> is public so the hit tester reproduces the
/// exact outline the renderer drew.
/// </summary>
/// <remarks>
/// Library orientation, in mm — the head facing right:
/// <code>
/// (0,-2.5)--(5,-2.5)--(10,0)--(5,2.5)--(0,2.5)--(0,-2.5)
/// </code>
/// </remarks>
public sealed class PageLinkArrowRenderer : ElementRenderer<PageLinkArrow>
{
    /// <summary>The arrow length in mm.</summary>
    public const double LengthMm = 10;

    /// <summary>The arrow width in mm: the tail span and the head's height.</summary>
    public const double HeightMm = 5;

    /// <summary>The tail length in mm.</summary>
    public const double TailLengthMm = 5;

    /// <summary>The outline weight, the 0.35 mm centreline weight a schematic Wire draws at.</summary>
    public const double WeightMm = 0.35;

    /// <summary>The link group number's height in mm.</summary>
    public const double LabelHeightMm = 2.5;

    /// <summary>The clearance in mm between the drawn outline and the number.</summary>
    public const double LabelGapMm = 1.5;

    /// <summary>
    /// The first point is repeated at the end, so an open polyline draws a closed arrow: six
    /// points, five edges.
    /// </summary>
    private static readonly Point2D[] Outline =
    {
        new Point2D(0, -2.5),
        new Point2D(5, -2.5),
        new Point2D(10, 0),
        new Point2D(5, 2.5),
        new Point2D(0, 2.5),
        new Point2D(0, -2.5),
    };

    /// <summary>The outline at <paramref name="direction"/> with its origin at <paramref name="position"/>: the
    /// library drawing turned onto the follow direction by a rotate placement, and translated into place.
    /// Point-for-point stable, since the placement applied is a quarter-turn rotation with no mirror.</summary>
    public static IReadOnlyList<Point2D> OutlineAt(Point2D position, LinkDirection direction)
    {
        // The origin, the tail's midpoint, lands on position. Since there is no mirror, result
        // point i always comes from library point i.
        var placement = new Placement(position, QuarterTurnsFor(direction), MirrorX: false);
        return Array.ConvertAll(Outline, placement.Apply);
    }

    protected override void Render(PageLinkArrow element, RenderContext context, ISchematicRenderer renderer)
    {
        var outline = OutlineAt(element.Position, element.Direction);
        renderer.DrawPolyline(outline, new StrokeSpec(RenderInk.Ink, WeightMm, LineStyle.Solid));
        // A null or empty group id draws the arrow without a number.
        if (!string.IsNullOrEmpty(element.LinkGroupId))
        {
            // Bounds come from the placed outline, so the gap holds for every direction.
            DrawLabel(element, BoundsOf(outline), renderer);
        }
    }

    /// <summary>
    /// The angle the library orientation is turned through, in clockwise quarter-turns.
    /// </summary>
    private static int QuarterTurnsFor(LinkDirection direction) => direction switch
    {
        LinkDirection.Right => 0,
        LinkDirection.Down => 1,
        LinkDirection.Left => 2,
        _ => 3, // Up
    };

    private static void DrawLabel(PageLinkArrow element, Rect2D bounds, ISchematicRenderer renderer)
    {
        // Left and Right arrows put the number above. Up and Down put it to the right, where the
        // arrow is narrow.
        var horizontal = element.Direction is LinkDirection.Left or LinkDirection.Right;
        // For example, a Right arrow at (0,0) spans X 0..10 and Y -2.5..2.5, so its number is
        // centred at (5, -4).
        var position = horizontal
            // Centred above an arrow pointing left or right.
            ? new Point2D(bounds.Centre.X, bounds.Y - LabelGapMm)
            // Beside an arrow pointing up or down, right of it at mid-height.
            : new Point2D(bounds.Right + LabelGapMm, bounds.Centre.Y + LabelHeightMm / 2);
        var anchor = horizontal ? TextAnchor.TopCentre : TextAnchor.LeftBaseline;
        renderer.DrawText(element.LinkGroupId, position, new TextSpec(LabelHeightMm, anchor, RenderInk.Ink, Bold: false));
    }

    private static Rect2D BoundsOf(IReadOnlyList<Point2D> points)
    {
        // Seeding from the first point needs a non-empty list; every outline here has six points.
        var left = points[0].X;
        var right = points[0].X;
        var top = points[0].Y;
        var bottom = points[0].Y;
        foreach (var point in points)
        {
            left = Math.Min(left, point.X);
            right = Math.Max(right, point.X);
            top = Math.Min(top, point.Y);
            bottom = Math.Max(bottom, point.Y);
        }
        // The minimum Y is passed as the rectangle's Y.
        return new Rect2D(left, top, right - left, bottom - top);
    }
}
