using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Geometry;

namespace Torlalia.Engine.Bounds;

/// <summary>
/// A page-link arrow has a fixed size, so its bounds are that size extending
/// from its position on the side the arrow points to, centred across its
/// direction of travel.
/// </summary>
public sealed class PageLinkArrowBounds : IElementBounds
{
    /// <summary>
    /// How far the arrow extends from its position.
    /// </summary>
    public const double LengthMm = 10d;

    /// <summary>
    /// How wide the arrow is across its direction of travel.
    /// </summary>
    public const double WidthMm = 5d;

    /// <inheritdoc />
    public Type ElementType => typeof(PageLinkArrow);

    /// <inheritdoc />
    public Rect2D Compute(ElementBase element, PageContext ctx)
    {
        var arrow = (PageLinkArrow)element;
        return Of(arrow.Position, arrow.Direction);
    }

    /// <summary>
    /// The bounds of an arrow positioned at <paramref name="position"/>
    /// pointing in <paramref name="direction"/>.
    /// </summary>
    public static Rect2D Of(Point2D position, LinkDirection direction)
    {
        // The arrow is centred across its travel direction: pointing Right from (20, 30), it spans
        // x 20 to 30 and y 27.5 to 32.5. Left and Up move the origin back by the length so the
        // rectangle still lies on the pointing side; the Up case puts y minus length on top,
        // matching a y axis that grows downward.
        double halfWidthMm = WidthMm / 2d;
        return direction switch
        {
            LinkDirection.Right => new Rect2D(position.X, position.Y - halfWidthMm, LengthMm, WidthMm),
            LinkDirection.Left => new Rect2D(position.X - LengthMm, position.Y - halfWidthMm, LengthMm, WidthMm),
            LinkDirection.Down => new Rect2D(position.X - halfWidthMm, position.Y, WidthMm, LengthMm),
            LinkDirection.Up => new Rect2D(position.X - halfWidthMm, position.Y - LengthMm, WidthMm, LengthMm),
            _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, "Unknown link direction.")
        };
    }
}
