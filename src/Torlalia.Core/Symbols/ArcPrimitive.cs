/*
 * Describes an arc by its centre, radius, start angle and sweep in degrees, with optional line
 * style and fill.
 */
namespace Torlalia.Core.Symbols
{
    public sealed record ArcPrimitive(Torlalia.Core.Geometry.Point2D Centre, double Radius, double StartDeg, double SweepDeg, double WeightMm, LineStyle Style = LineStyle.Solid, bool Fill = false) : GraphicPrimitive(WeightMm);
}
