using PdfSharp.Drawing;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Export.Pdf.Fonts;
using Torlalia.Rendering;

namespace Torlalia.Export.Pdf;

/// <summary>
/// <see cref="ISchematicRenderer"/> over a PDFsharp <see cref="XGraphics"/> — the PDF export's
/// single drawing device.
/// </summary>
public sealed class PdfSharpRenderer : ISchematicRenderer
{
    private const double FullTurnDeg = 360.0;

    private readonly XGraphics _graphics;

    // One XFont per distinct size and weight, built once.
    private readonly Dictionary<(double HeightMm, bool Bold), XFont> _fonts = new();

    /// <summary>Draws onto <paramref name="graphics"/> (the PDF's own graphics state).</summary>
    public PdfSharpRenderer(XGraphics graphics)
    {
        ArgumentNullException.ThrowIfNull(graphics);
        // Registration is done before any font is requested through Font below.
        PdfFontRegistry.EnsureRegistered();
        _graphics = graphics;
    }

    /// <inheritdoc />
    public void DrawLine(Point2D a, Point2D b, StrokeSpec stroke) =>
        _graphics.DrawLine(PdfInk.Pen(stroke), UnitConversion.Point(a), UnitConversion.Point(b));

    /// <inheritdoc />
    public void DrawPolyline(IReadOnlyList<Point2D> points, StrokeSpec stroke)
    {
        ArgumentNullException.ThrowIfNull(points);
        // With fewer than two points there is no segment, so nothing is drawn.
        if (points.Count < 2) return;
        _graphics.DrawLines(PdfInk.Pen(stroke), Converted(points));
    }

    /// <inheritdoc />
    public void DrawPolyline(IReadOnlyList<Point2D> points, StrokeSpec stroke, string? fillHex)
    {
        ArgumentNullException.ThrowIfNull(points);
        if (fillHex is null) { DrawPolyline(points, stroke); return; }
        // A fill needs an enclosed shape to fill, so it is for three points and up — a "filled
        // polyline" of two points is a line.
        if (points.Count < 3) { DrawPolyline(points, stroke); return; }
        // With Alternate (even-odd) filling, the parts where a self-crossing outline overlaps
        // itself are left unfilled.
        _graphics.DrawPolygon(PdfInk.Pen(stroke), PdfInk.Brush(fillHex), Converted(points), XFillMode.Alternate);
    }

    private static XPoint[] Converted(IReadOnlyList<Point2D> points)
    {
        var converted = new XPoint[points.Count];
        for (var i = 0; i < points.Count; i++) converted[i] = UnitConversion.Point(points[i]);
        return converted;
    }

    /// <inheritdoc />
    public void DrawRect(Rect2D rect, StrokeSpec stroke, string? fillHex = null)
    {
        var bounds = UnitConversion.Rect(rect);
        if (fillHex is null)
            _graphics.DrawRectangle(PdfInk.Pen(stroke), bounds);
        else
            _graphics.DrawRectangle(PdfInk.Pen(stroke), PdfInk.Brush(fillHex), bounds);
    }

    /// <inheritdoc />
    public void DrawCircle(Point2D centre, double radius, StrokeSpec stroke, string? fillHex = null)
    {
        // The check is written as !(radius > 0) so that a NaN radius is skipped along with zero
        // and negative ones.
        if (!(radius > 0)) return;
        var bounds = UnitConversion.Bounds(centre, radius);
        if (fillHex is null)
            _graphics.DrawEllipse(PdfInk.Pen(stroke), bounds);
        else
            _graphics.DrawEllipse(PdfInk.Pen(stroke), PdfInk.Brush(fillHex), bounds);
    }

    /// <inheritdoc />
    public void DrawArc(Point2D centre, double radius, double startDeg, double sweepDeg, StrokeSpec stroke) =>
        DrawArc(centre, radius, startDeg, sweepDeg, stroke, null);

    /// <inheritdoc />
    public void DrawArc(Point2D centre, double radius, double startDeg, double sweepDeg, StrokeSpec stroke, string? fillHex)
    {
        // A zero, negative or NaN radius, a non-finite angle, or a zero sweep all draw nothing.
        if (!(radius > 0) || !double.IsFinite(startDeg) || !double.IsFinite(sweepDeg) || sweepDeg == 0) return;
        var bounds = UnitConversion.Bounds(centre, radius);
        var pen = PdfInk.Pen(stroke);
        var brush = fillHex is null ? null : PdfInk.Brush(fillHex);

        // A full turn is drawn as an ellipse rather than as an arc.
        if (Math.Abs(sweepDeg) >= FullTurnDeg)
        {
            if (brush is null) _graphics.DrawEllipse(pen, bounds);
            else _graphics.DrawEllipse(pen, brush, bounds);
            return;
        }
        if (brush is null)
        {
            // PDFsharp takes the start and sweep in degrees, the unit already held here, so they
            // pass through unconverted.
            _graphics.DrawArc(pen, bounds, startDeg, sweepDeg);
            return;
        }

        // A filled arc is drawn as a closed path figure holding the arc.
        var wedge = new XGraphicsPath { FillMode = XFillMode.Alternate };
        wedge.AddArc(bounds, startDeg, sweepDeg);
        // Closing the figure joins the arc's two ends with a straight chord, so the fill covers
        // the segment between arc and chord rather than a pie slice through the centre.
        wedge.CloseFigure();
        _graphics.DrawPath(pen, brush, wedge);
    }

    /// <inheritdoc />
    public void DrawText(string text, Point2D at, TextSpec spec)
    {
        // Empty text, or a height that is not positive or is NaN, draws nothing and builds no
        // font.
        if (string.IsNullOrEmpty(text) || !(spec.HeightMm > 0)) return;
        var font = Font(spec.HeightMm, spec.Bold);
        var origin = UnitConversion.Point(at);

        // Horizontal anchor is the measured width, and the vertical is the text height.
        var x = origin.X + HorizontalOffsetPt(text, font, spec.Anchor);
        var y = origin.Y + VerticalOffsetPt(spec);
        // A turned text pivots on the anchor; the turn is restored so it never carries into later
        // drawing.
        var state = spec.RotationSteps == 0 ? null : _graphics.Save();
        if (state is not null) _graphics.RotateAtTransform(90.0 * spec.RotationSteps, origin);
        // With baseline-left alignment, the two offsets above alone decide where the text lands.
        _graphics.DrawString(text, font, PdfInk.Brush(spec.ColourHex), new XPoint(x, y), XStringFormats.BaseLineLeft);
        if (state is not null) _graphics.Restore(state);
    }

    /// <summary>
    /// Where the text's ink should start, horizontally, in points, given the anchor.
    /// </summary>
    /// <remarks>
    /// <c>XGraphics.DrawString</c> places a point, and <see cref="TextAnchor"/> says which point
    /// the caller's is — so for a centred anchor this is <c>-MeasureString(text).Width/2</c>, for
    /// a right-hand one (<see cref="TextAnchor.RightBaseline"/>, <see cref="TextAnchor.MiddleRight"/>)
    /// it is <c>-Width</c>, and otherwise zero.
    /// </remarks>
    private double HorizontalOffsetPt(string text, XFont font, TextAnchor anchor) => anchor switch
    {
        TextAnchor.CentreBaseline or TextAnchor.TopCentre or TextAnchor.BottomCentre => -_graphics.MeasureString(text, font).Width / 2,
        TextAnchor.RightBaseline or TextAnchor.MiddleRight => -_graphics.MeasureString(text, font).Width,
        _ => 0,
    };

    /// <summary>How far the baseline lies below the anchor, in points: the text height for a top-placed anchor, half of
    /// it for a middle one, otherwise zero (a bottom anchor sits on its baseline).</summary>
    private static double VerticalOffsetPt(TextSpec spec) => spec.Anchor switch
    {
        TextAnchor.TopLeft or TextAnchor.TopCentre => UnitConversion.ToPoints(spec.HeightMm),
        TextAnchor.MiddleLeft or TextAnchor.MiddleRight => UnitConversion.ToPoints(spec.HeightMm) / 2,
        _ => 0,
    };

    private XFont Font(double heightMm, bool bold)
    {
        var key = (heightMm, bold);
        // The key compares exact doubles, so 2.5 and 2.5000001 get separate fonts. The cache lives
        // as long as this renderer.
        if (!_fonts.TryGetValue(key, out var font))
            _fonts[key] = font = PdfFontRegistry.Font(heightMm, bold);
        return font;
    }
}
