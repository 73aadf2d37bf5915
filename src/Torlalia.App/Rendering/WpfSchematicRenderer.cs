using System.Collections.Concurrent;
using Torlalia.Core;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;
using System.Windows;
using System.Windows.Media;

namespace Torlalia.App.Rendering;

/// <summary>
/// The WPF implementation of <see cref="ISchematicRenderer"/>: drawings go straight
/// onto a <see cref="DrawingContext"/> in document units, so the same code path
/// serves every surface the context draws to. x is right, y is DOWN — WPF's own
/// convention, so there is no flip here.
/// </summary>
public sealed class WpfSchematicRenderer : ISchematicRenderer {
    /// <summary>Arial cap height over em size, so a capital renders at the
    /// requested text height.</summary>
    public const double ArialCapRatio = 0.716;

    // Arial, Regular and Bold.
    private static readonly Typeface Regular = new(new FontFamily("Arial"),
        FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

    private static readonly Typeface Bold = new(new FontFamily("Arial"),
        FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

    private readonly DrawingContext _dc;
    private readonly double _pixelsPerDip;

    /// <summary>
    /// pixelsPerDip feeds FormattedText so glyphs are laid out for the target DPI.
    /// </summary>
    public WpfSchematicRenderer(DrawingContext dc, double pixelsPerDip) {
        _dc = dc;
        _pixelsPerDip = pixelsPerDip;
    }

    public void DrawLine(Point2D a, Point2D b, StrokeSpec stroke) =>
        _dc.DrawLine(MakePen(stroke), ToPoint(a), ToPoint(b));

    public void DrawPolyline(IReadOnlyList<Point2D> points, StrokeSpec stroke) {
        ArgumentNullException.ThrowIfNull(points);
        // Fewer than two points draws nothing, not a dot.
        if (points.Count < 2) {
            return;
        }
        var pen = MakePen(stroke);
        // Each segment is a separate line, so joins between segments are not mitred.
        for (var i = 1; i < points.Count; i++) {
            _dc.DrawLine(pen, ToPoint(points[i - 1]), ToPoint(points[i]));
        }
    }

    /// <summary>
    /// One closed outline with both its fill and its stroke. Without a fill, or with
    /// fewer than three points, this draws an open polyline instead.
    /// </summary>
    public void DrawPolyline(IReadOnlyList<Point2D> points, StrokeSpec stroke, string fillHex) {
        ArgumentNullException.ThrowIfNull(points);
        // A null fill or a two-point outline falls back to the open overload, so no fill is drawn.
        if (fillHex is null || points.Count < 3) {
            DrawPolyline(points, stroke);
            return;
        }
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open()) {
            ctx.BeginFigure(ToPoint(points[0]), isFilled: true, isClosed: true);
            // The first point starts the figure, so only the remaining points are passed; isClosed
            // draws the final edge back to the first point.
            ctx.PolyLineTo(points.Skip(1).Select(ToPoint).ToList(), isStroked: true, isSmoothJoin: false);
        }
        // Freezing lets WPF skip change tracking for geometry that is never edited after this.
        geometry.Freeze();
        _dc.DrawGeometry(FillBrush(fillHex), MakePen(stroke), geometry);
    }

    public void DrawRect(Rect2D rect, StrokeSpec stroke, string? fillHex = null) =>
        _dc.DrawRectangle(FillBrush(fillHex), MakePen(stroke),
            new Rect(rect.X, rect.Y, rect.Width, rect.Height));

    public void DrawCircle(Point2D centre, double radius, StrokeSpec stroke, string? fillHex = null) =>
        _dc.DrawEllipse(FillBrush(fillHex), MakePen(stroke), ToPoint(centre), radius, radius);

    public void DrawArc(Point2D centre, double radius, double startDeg, double sweepDeg, StrokeSpec stroke) =>
        DrawArc(centre, radius, startDeg, sweepDeg, stroke, null);

    /// <summary>
    /// Arcs are drawn with real mathematical start/end points, so an arc is genuine
    /// geometry.
    /// </summary>
    public void DrawArc(Point2D centre, double radius, double startDeg, double sweepDeg, StrokeSpec stroke, string? fillHex) {
        var start = PointOnCircle(centre, radius, startDeg);
        var end = PointOnCircle(centre, radius, startDeg + sweepDeg);
        // With y down, a positive sweep turns clockwise on screen; a sweep of 90 from 0 runs from
        // the +x point to the point below the centre.
        var direction = sweepDeg >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
        // A sweep over 180 degrees needs the large-arc flag, because start and end alone fit two
        // arcs; a sweep of exactly 360 gives equal start and end points.
        var isLargeArc = Math.Abs(sweepDeg) > 180.0;
        // A filled arc is closed with its chord; an open arc stays an arc and a stroke.
        var filled = fillHex is not null;
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open()) {
            ctx.BeginFigure(start, isFilled: filled, isClosed: filled);
            ctx.ArcTo(end, new Size(radius, radius), 0, isLargeArc, direction, isStroked: true, isSmoothJoin: false);
        }
        geometry.Freeze();
        _dc.DrawGeometry(FillBrush(fillHex), MakePen(stroke), geometry);
    }

    /// <summary>
    /// Anchored text. WPF's <c>FormattedText</c> takes EM size, so the glyphs are
    /// scaled up by <c>1 / ArialCapRatio</c> so a capital renders
    /// <see cref="TextSpec.HeightMm"/> tall.
    /// </summary>
    public void DrawText(string text, Point2D at, TextSpec spec) {
        if (string.IsNullOrEmpty(text)) {
            return;
        }
        // At 2.5 mm text height, the em size is 2.5 / 0.716 = 3.49 mm.
        var emSize = spec.HeightMm / ArialCapRatio;
        var typeface = spec.Bold ? Bold : Regular;
        var formatted = new FormattedText(
            text,
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            typeface,
            emSize,
            Brush(spec.ColourHex),
            _pixelsPerDip) { LineHeight = spec.HeightMm * spec.LineSpacing };

        // Baseline anchors lift the origin by the first line's baseline, since WPF draws text from
        // its top-left corner (a Bottom anchor sits on its baseline too); Top anchors hang the text
        // below the point, Middle ones put the baseline half a text height below it, and any other
        // anchor falls back to top-left.
        var origin = spec.Anchor switch {
            TextAnchor.LeftBaseline or TextAnchor.BottomLeft => new Point(at.X, at.Y - formatted.Baseline),
            TextAnchor.CentreBaseline or TextAnchor.BottomCentre => new Point(at.X - formatted.Width / 2.0, at.Y - formatted.Baseline),
            TextAnchor.RightBaseline => new Point(at.X - formatted.Width, at.Y - formatted.Baseline),
            TextAnchor.TopLeft => new Point(at.X, at.Y),
            TextAnchor.TopCentre => new Point(at.X - formatted.Width / 2.0, at.Y),
            TextAnchor.MiddleLeft => new Point(at.X, at.Y - formatted.Baseline + spec.HeightMm / 2.0),
            TextAnchor.MiddleRight => new Point(at.X - formatted.Width, at.Y - formatted.Baseline + spec.HeightMm / 2.0),
            _ => new Point(at.X, at.Y),
        };
        // The turn pivots on the anchor point.
        _dc.PushTransform(new RotateTransform(90.0 * spec.RotationSteps, at.X, at.Y));
        _dc.DrawText(formatted, origin);
        _dc.Pop();
    }

    private static Point ToPoint(Point2D p) => new(p.X, p.Y);

    private static Point PointOnCircle(Point2D centre, double radius, double angleDeg) {
        var rad = angleDeg * Math.PI / 180.0;
        // x right, y DOWN.
        return new Point(centre.X + radius * Math.Cos(rad), centre.Y + radius * Math.Sin(rad));
    }

    private static Brush? FillBrush(string? fillHex) => fillHex is null ? null : Brush(fillHex);

    private static Pen MakePen(StrokeSpec stroke) {
        // Flat caps and mitred joins keep line ends exactly at their drawn coordinates.
        var pen = new Pen(Brush(stroke.ColourHex), stroke.WeightMm) {
            StartLineCap = PenLineCap.Flat,
            EndLineCap = PenLineCap.Flat,
            LineJoin = PenLineJoin.Miter,
        };
        var segments = LineStyles.PatternMm(stroke.Style);
        // An empty pattern means a solid line.
        if (segments.Count > 0) {
            // WPF dash arrays are expressed as MULTIPLES of the pen thickness, so
            // divide the mm pattern by the weight to land back on millimetres.
            pen.DashStyle = new DashStyle(segments.Select(mm => mm / stroke.WeightMm).ToList(), 0);
        } else {
            pen.DashStyle = DashStyles.Solid;
        }
        pen.Freeze();
        return pen;
    }

    /// <summary>
    /// Brushes are cached by hex string, so differently written forms of one colour get separate
    /// entries; the cache is never cleared.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SolidColorBrush> BrushCache = new();

    /// <summary>
    /// An unparseable hex throws from ColorConverter.
    /// </summary>
    private static SolidColorBrush Brush(string hex) => BrushCache.GetOrAdd(hex, key => {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(key));
        brush.Freeze();
        return brush;
    });
}
