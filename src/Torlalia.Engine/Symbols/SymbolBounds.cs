using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Geometry;

namespace Torlalia.Engine.Symbols;

/// <summary>
/// Extents for symbols, used for previews and hit boxes; text size is estimated, not measured.
/// </summary>
public static class SymbolBounds
{
    /// <summary>Monospace text width model: glyph advance ≈ 0.6 of the cap height, so each half of the
    /// advance uses 0.4 of the cap height.</summary>
    private const double TextHalfAdvanceFactor = 0.4;

    /// <summary>Descender allowance below the baseline when estimating text extents.</summary>
    private const double TextDescenderFactor = 0.25;

    /// <summary>Bounding box spanning every primitive's extent and every pin location, or <c>null</c>
    /// when there is nothing to bound.</summary>
    public static Rect2D? BoundsOf(IEnumerable<GraphicPrimitive> graphics, IEnumerable<Pin> pins)
    {
        ArgumentNullException.ThrowIfNull(graphics);
        ArgumentNullException.ThrowIfNull(pins);

        List<Point2D> points = [];
        foreach (GraphicPrimitive primitive in graphics)
        {
            AddExtent(points, primitive);
        }

        foreach (Pin pin in pins)
        {
            points.Add(pin.At);
        }

        // With no primitives and no pins there is nothing to bound, so the result is null rather
        // than an empty rectangle.
        return points.Count > 0 ? GeometryMath.EnclosingRect(points) : null;
    }

    private static void AddExtent(List<Point2D> points, GraphicPrimitive primitive)
    {
        switch (primitive)
        {
            case LinePrimitive line:
                points.Add(line.A);
                points.Add(line.B);
                break;
            case RectPrimitive rect:
                points.Add(new Point2D(rect.Rect.X, rect.Rect.Y));
                points.Add(new Point2D(rect.Rect.Right, rect.Rect.Bottom));
                break;
            case CirclePrimitive circle:
                points.Add(new Point2D(circle.Centre.X - circle.Radius, circle.Centre.Y - circle.Radius));
                points.Add(new Point2D(circle.Centre.X + circle.Radius, circle.Centre.Y + circle.Radius));
                break;
            case ArcPrimitive arc:
                // The arc adds its full circle's box, so the bounds can be larger than the drawn
                // arc but never smaller.
                points.Add(new Point2D(arc.Centre.X - arc.Radius, arc.Centre.Y - arc.Radius));
                points.Add(new Point2D(arc.Centre.X + arc.Radius, arc.Centre.Y + arc.Radius));
                break;
            case PolylinePrimitive polyline:
                points.AddRange(polyline.Points);
                break;
            case TextPrimitive text:
                foreach (Point2D corner in TextBox(text).Corners())
                {
                    points.Add(corner);
                }

                break;
        }
    }

    /// <summary>Estimated extents of a text primitive: width is the cap height scaled by the monospace
    /// per-character advance (with a small floor for empty strings); height spans cap height plus a
    /// descender allowance; the box rises <see cref="TextPrimitive.HeightMm"/> above the anchor.</summary>
    internal static Rect2D TextBox(TextPrimitive text)
    {
        // For example a 2.5 mm high "K1" gives a half width of 2.5 × 0.4 × 2 = 2 mm, so 4 mm in
        // all; an empty string keeps the 0.2 mm minimum width.
        double halfWidth = Math.Max(text.HeightMm * TextHalfAdvanceFactor * text.Text.Length, 0.1);
        // The top sits one cap height above the anchor and the height adds a 25% descender, so the
        // box reaches 0.25 × height below the anchor.
        return new Rect2D(text.At.X - halfWidth, text.At.Y - text.HeightMm, halfWidth * 2.0, text.HeightMm * (1.0 + TextDescenderFactor));
    }

    /// <summary>
    /// Two opposite corners are enough, since callers only enclose them in a box.
    /// </summary>
    private static IEnumerable<Point2D> Corners(this Rect2D rect)
    {
        yield return new Point2D(rect.X, rect.Y);
        yield return new Point2D(rect.Right, rect.Bottom);
    }
}
