/*
 * Describes a circle by centre and radius, with optional style and fill.
 */
namespace Torlalia.Core.Symbols
{
    public sealed record CirclePrimitive(Torlalia.Core.Geometry.Point2D Centre, double Radius, double WeightMm, LineStyle Style = LineStyle.Solid, bool Fill = false) : GraphicPrimitive(WeightMm);
}
