using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Symbols;
using Torlalia.Rendering;
using Torlalia.Rendering.Symbols;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// How the symbol editor paints a symbol's artwork, pins, pin labels and anchors.
/// </summary>
public static class DraftPainter
{
    /// <summary>The pin stroke the editor paints with, as an <c>#rrggbb</c> value.</summary>
    public const string PinColour = "#2F8F3B";

    public const string SelectionColour = "#2F5E8D";
    public const string AnchorColour    = "#7D3C98";
    public const string QuietColour     = "#8A939C";
    public const string OriginColour    = "#C0392B";

    /// <summary>Draws one body primitive in black with the primitive's own weight and line style.</summary>
    public static void DrawArtwork(GraphicPrimitive primitive, ISchematicRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(primitive);
        DrawPrimitive(primitive, new StrokeSpec("#000000", primitive.WeightMm, primitive.StyleOf()), renderer);
    }

    public static void DrawPrimitive(GraphicPrimitive primitive, StrokeSpec stroke, ISchematicRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(primitive);
        ArgumentNullException.ThrowIfNull(renderer);

        // Filled shapes take the stroke colour as fill, so fill and outline always match.
        var fill = primitive.IsFilled() ? stroke.ColourHex : null;

        switch (primitive)
        {
            case LinePrimitive line:
                renderer.DrawLine(line.A, line.B, stroke);
                break;
            case RectPrimitive rect:
                renderer.DrawRect(rect.Rect, stroke, fill);
                break;
            case CirclePrimitive circle:
                renderer.DrawCircle(circle.Centre, circle.Radius, stroke, fill);
                break;
            case ArcPrimitive arc:
                renderer.DrawArc(arc.Centre, arc.Radius, arc.StartDeg, arc.SweepDeg, stroke, fill);
                break;
            // A polyline with fewer than two points is skipped silently; Ring also relies on this
            // to index the first and last point.
            case PolylinePrimitive polyline when polyline.Points.Count >= 2:
                renderer.DrawPolyline(Ring(polyline), stroke, fill);
                break;
            case TextPrimitive text:
                renderer.DrawText(text.Text, text.At, new TextSpec(text.HeightMm, TextAnchor.MiddleLeft, stroke.ColourHex));
                break;
        }
    }

    /// <summary>The outline a renderer strokes: a filled polyline is wrapped back onto its first point.</summary>
    private static IReadOnlyList<Point2D> Ring(PolylinePrimitive polyline)
    {
        // Open polylines are drawn as they are; a filled one already closed is not given a
        // duplicate closing point.
        if (!polyline.Fill || polyline.Points[0] == polyline.Points[^1])
            return polyline.Points;

        // Appends the first point so the outline of a filled shape is stroked closed.
        return [.. polyline.Points, polyline.Points[0]];
    }

    /// <summary>
    /// A square marking a pin, with an outward tick.
    /// </summary>
    public static void DrawPin(ISchematicRenderer renderer, Point2D at, PinDirection direction,
                               double halfMm, double tickMm, double weightMm, string colourHex)
    {
        ArgumentNullException.ThrowIfNull(renderer);

        var stroke = new StrokeSpec(colourHex, weightMm);

        renderer.DrawRect(new Rect2D(at.X - halfMm, at.Y - halfMm, 2 * halfMm, 2 * halfMm), stroke);

        var outward = Outward(direction);
        // The tick starts at the square's edge, not its centre, so it does not cross the pin
        // marker.
        renderer.DrawLine(new Point2D(at.X + outward.X * halfMm, at.Y + outward.Y * halfMm),
                          new Point2D(at.X + outward.X * (halfMm + tickMm), at.Y + outward.Y * (halfMm + tickMm)), stroke);
    }

    /// <summary>Where a pin's label is placed, relative to the symbol's origin.</summary>
    public static PinLabelSpot PinLabelAt(Pin pin)
        => PinLabelPlacement.For(pin, Placement.AtPoint(Point2D.Origin), SymbolDrafting.PinLabelHeightMm, SymbolDrafting.PinLabelGapMm);

    /// <summary>Draws a pin's label at its stored placement.</summary>
    public static void DrawPinLabel(ISchematicRenderer renderer, Pin pin, string colourHex)
    {
        ArgumentNullException.ThrowIfNull(renderer);
        ArgumentNullException.ThrowIfNull(pin);

        if (string.IsNullOrEmpty(pin.Label))
            return;

        var at = PinLabelAt(pin);
        renderer.DrawText(pin.Label, at.At, new TextSpec(SymbolDrafting.PinLabelHeightMm, at.Anchor, colourHex));
    }

    /// <summary>A cross with a ring round it and the anchor's key beside it.</summary>
    public static void DrawAnchor(ISchematicRenderer renderer, Point2D at, string key, double halfMm, double textHeightMm,
                                  double weightMm, string colourHex)
    {
        ArgumentNullException.ThrowIfNull(renderer);

        var stroke = new StrokeSpec(colourHex, weightMm);

        renderer.DrawLine(new Point2D(at.X - halfMm, at.Y), new Point2D(at.X + halfMm, at.Y), stroke);
        renderer.DrawLine(new Point2D(at.X, at.Y - halfMm), new Point2D(at.X, at.Y + halfMm), stroke);
        renderer.DrawCircle(at, halfMm, stroke);
        // The key starts two half-widths right of centre, one half-width clear of the ring.
        renderer.DrawText(key, new Point2D(at.X + halfMm * 2, at.Y),
                          new TextSpec(textHeightMm, TextAnchor.BottomLeft, colourHex));
    }

    /// <summary>A cross with no ring.</summary>
    public static void DrawCross(ISchematicRenderer renderer, Point2D at, double armMm, double weightMm, string colourHex)
    {
        ArgumentNullException.ThrowIfNull(renderer);

        var stroke = new StrokeSpec(colourHex, weightMm);
        renderer.DrawLine(new Point2D(at.X - armMm, at.Y), new Point2D(at.X + armMm, at.Y), stroke);
        renderer.DrawLine(new Point2D(at.X, at.Y - armMm), new Point2D(at.X, at.Y + armMm), stroke);
    }

    /// <summary>The direction away from the part's body for a pin on the named side.</summary>
    public static Point2D Outward(PinDirection direction) => direction switch
    {
        PinDirection.Up => new Point2D(0, -1),
        PinDirection.Down => new Point2D(0, 1),
        PinDirection.Left => new Point2D(-1, 0),
        _              => new Point2D(1, 0)
    };
}
