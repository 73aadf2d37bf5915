using System.Collections.Generic;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering;

/// <summary>Everything a renderer can draw, expressed as engine geometry in millimetres with
/// Y-down. The interface names no device.</summary>
public interface ISchematicRenderer
{
    void DrawLine(Point2D a, Point2D b, StrokeSpec stroke);
    void DrawPolyline(IReadOnlyList<Point2D> points, StrokeSpec stroke);
    void DrawRect(Rect2D rect, StrokeSpec stroke, string? fillHex = null);
    void DrawCircle(Point2D centre, double radius, StrokeSpec stroke, string? fillHex = null);

    /// <summary>An arc spanning <paramref name="sweepDeg"/> around <paramref name="centre"/>.</summary>
    void DrawArc(Point2D centre, double radius, double startDeg, double sweepDeg, StrokeSpec stroke);

    /// <summary>Text anchored by a nine-position grid; <paramref name="at"/> is the anchor point.</summary>
    void DrawText(string text, Point2D at, TextSpec spec);

    /// <summary>
    /// This default drops the fill, so a surface that does not override it draws the polyline
    /// unfilled.
    /// </summary>
    void DrawPolyline(IReadOnlyList<Point2D> points, StrokeSpec stroke, string? fillHex)
        => DrawPolyline(points, stroke);

    /// <summary>
    /// As with the polyline, the fill is ignored here unless the surface overrides this overload.
    /// </summary>
    void DrawArc(Point2D centre, double radius, double startDeg, double sweepDeg, StrokeSpec stroke, string? fillHex)
        => DrawArc(centre, radius, startDeg, sweepDeg, stroke);
}
