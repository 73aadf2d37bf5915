using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Torlalia.App.Rendering;
using Torlalia.Core;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;
using Torlalia.Rendering.Symbols;

namespace Torlalia.App.Views.Palette;

/// <summary>
/// Draws one symbol photo-accurate at small size, for the palette's icon view.
///
/// <para>
/// The icon is the symbol as the page will show it, not a diagram drawn beside it: the
/// same <see cref="PlacedSymbol.Transform"/> and the same renderer the editor uses, so a
/// grommet's bore reads as a hole, a split terminal as two cage jaws, a conductor as a
/// circle enclosing a cross. Every primitive kind — line, rect, circle, arc, polyline —
/// that a symbol can carry is drawn, so whatever it carries here is what lands on the
/// wire when the user places it.
/// </para>
/// </summary>
public static class SymbolThumbnail
{
    /// <summary>Edge of the icon's model, in device-independent pixels.</summary>
    public const double SizeDip = 40;

    /// <summary>Quiet margin kept clear of the icon's edge, as a fraction of its size.</summary>
    private const double PaddingFraction = 0.1;

    /// <summary>Hairline the artwork is stroked with; geometry enlarges, the hairline does not.</summary>
    private const double StrokeDip = 1.1;

    /// <summary>
    /// Largest scale a tiny symbol is drawn at. Without a cap a one-centimetre dimension
    /// would blow its artwork out to a smear instead of leaving it a small dimension.
    /// </summary>
    private const double MaxScale = 1000;

    /// <summary>One rendering per symbol; definitions are immutable by convention.</summary>
    private static readonly Dictionary<SymbolDefId, ImageSource> Cache = [];

    /// <summary>Drops one symbol's cached icon — when its user definition was removed.</summary>
    public static void Forget(SymbolDefId id) => Cache.Remove(id);

    /// <summary>An <see cref="Image"/> showing <paramref name="definition"/>, ready for a row.</summary>
    public static Image Create(SymbolDefinition definition)
    {
        return new Image
        {
            Source = For(definition),
            Width = SizeDip,
            Height = SizeDip,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Center,
        };
    }

    /// <summary>
    /// The frozen icon for <paramref name="definition"/>, rendered once and cached — safe
    /// because a definition's artwork never changes once registered.
    /// </summary>
    public static ImageSource For(SymbolDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);

        // The cache is keyed by id alone, so a definition re-registered under the same id keeps
        // its old icon until Forget drops it.
        if (Cache.TryGetValue(definition.Id, out ImageSource? cached))
            return cached;

        // Render runs only on a miss; two definitions sharing an id share whichever icon was
        // rendered first.
        ImageSource rendered = Render(definition);
        Cache[definition.Id] = rendered;
        return rendered;
    }

    private static ImageSource Render(SymbolDefinition definition)
    {
        var canvas = new Rect(0, 0, SizeDip, SizeDip);
        // The clip bounds the drawing to the icon square, so artwork wider than the padded area
        // after the scale cap is cut at the edge rather than enlarging the image.
        var clip = new RectangleGeometry(canvas);
        clip.Freeze();

        var icon = new DrawingGroup { ClipGeometry = clip };
        using (DrawingContext dc = icon.Open())
        {
            // A transparent fill gives an image source its full point size; without any
            // painted content the image would report a zero size and lay out empty.
            dc.DrawRectangle(Brushes.Transparent, null, canvas);

            // The artwork is drawn in its own model coordinates, so exactly as the part
            // would show. Nothing is stretched to a fixed scale here — with one frame for
            // every part a dimension is sub-millimetre while a grommet is tens of
            // millimetres, and either stretched to fill or drawn at one scale one of them
            // is a blob of ink with nothing to tell it what it is. Instead it is fitted,
            // centred and capped at the largest scale a palette can afford, so each row
            // reads as itself.
            double scale = ScaleFor(definition.Bounds);
            // Built from the same scale the hairline is divided by, so stroke width and geometry
            // zoom stay in step.
            var toIcon = new MatrixTransform(TileMatrix(definition.Bounds, scale));

            dc.PushTransform(toIcon);
            // The renderer gets a scale of 1 because the zoom is already in the pushed transform;
            // passing the zoom again would apply it twice.
            Draw(definition, scale, new WpfSchematicRenderer(dc, 1));
            // Pop pairs with PushTransform; an unbalanced push would leave the transform on
            // anything drawn afterwards in this context.
            dc.Pop();
        }

        // Freezing makes the drawing immutable and usable from any thread, which sharing one
        // cached instance across every palette row relies on.
        icon.Freeze();
        var image = new DrawingImage(icon);
        image.Freeze();
        return image;
    }

    private static void Draw(SymbolDefinition definition, double scale, ISchematicRenderer renderer)
    {
        // The hairline is a device-independent pixel, so in model units it is the fixed
        // size divided by the zoom the icon is drawn at.
        double hairline = StrokeDip / scale;

        foreach (GraphicPrimitive graphic in definition.Graphics)
        {
            // A symbol carries no rotation, so the placed transform is the identity and
            // here only confirms that. Going through the shared transform is what keeps
            // the icon and the placed symbol on one drawing path.
            var shown = PlacedSymbol.Transform(graphic, Placement.AtPoint(Point2D.Origin));
            // Every primitive gets the same black hairline; only the dash style comes from the
            // primitive itself.
            var stroke = new StrokeSpec("#000000", hairline, shown.StyleOf());

            switch (shown)
            {
                case LinePrimitive line:
                    renderer.DrawLine(line.A, line.B, stroke);
                    break;
                case RectPrimitive rect:
                    renderer.DrawRect(rect.Rect, stroke, rect.Fill ? "#000000" : null);
                    break;
                case CirclePrimitive circle:
                    renderer.DrawCircle(circle.Centre, circle.Radius, stroke,
                        circle.Fill ? "#000000" : null);
                    break;
                case ArcPrimitive arc:
                    renderer.DrawArc(arc.Centre, arc.Radius, arc.StartDeg, arc.SweepDeg, stroke,
                        arc.Fill ? "#000000" : null);
                    break;
                // A polyline with fewer than two points has no segment to draw and falls through
                // the switch unpainted, as do any primitive kinds not listed.
                case PolylinePrimitive polyline when polyline.Points.Count >= 2:
                    renderer.DrawPolyline(polyline.Points, stroke,
                        polyline.Fill ? "#000000" : null);
                    break;
            }
        }
    }

    /// <summary>
    /// Zoom the artwork is drawn at: enough that its longest edge fills the icon's
    /// artwork area, capped at <see cref="MaxScale"/> so a millimetre-scale symbol stays
    /// a small dimension rather than becoming a blob.
    /// </summary>
    private static double ScaleFor(Rect2D bounds)
    {
        // With a 40 DIP icon and 0.1 padding the artwork area is 40 − 2 × 4 = 32 DIP.
        double available = SizeDip - 2 * (SizeDip * PaddingFraction);
        // A zero-width edge, such as a vertical line, gives no constraint on that axis, so
        // infinity keeps it out of the Min.
        double fitX = bounds.Width > 0 ? available / bounds.Width : double.PositiveInfinity;
        double fitY = bounds.Height > 0 ? available / bounds.Height : double.PositiveInfinity;
        // A 64 × 16 mm symbol gives fitX = 0.5 and fitY = 2, so 0.5 is used and the long edge
        // fills the 32 DIP.
        double fit = Math.Min(fitX, fitY);

        // Both edges zero, a single point, leaves fit infinite and the artwork is drawn at scale
        // 1; otherwise a 0.01 × 0.01 symbol would need 3200 and is held to 1000.
        return double.IsInfinity(fit) ? 1 : Math.Min(fit, MaxScale);
    }

    /// <summary>
    /// Maps the symbol's own coordinates into the icon.
    /// </summary>
    private static Matrix TileMatrix(Rect2D bounds, double scale)
    {
        // Centre the artwork on its own centre, scale it, then pin its centre to the
        // middle of the icon — so a symbol drawn a long way from its origin is still
        // visible, and one drawn at it is unmoved.
        Point2D centre = bounds.Centre;

        var matrix = Matrix.Identity;
        // WPF Matrix operations append, so this order is: move the bounds centre to the origin,
        // scale about it, then move it to the icon centre at (20, 20).
        matrix.Translate(-centre.X, -centre.Y);
        matrix.Scale(scale, scale);
        matrix.Translate(SizeDip / 2, SizeDip / 2);
        return matrix;
    }
}
