/*
 * Describes a rectangle from a Rect2D, with line weight, style and fill.
 */
namespace Torlalia.Core.Symbols
{
    public sealed record RectPrimitive(Torlalia.Core.Geometry.Rect2D Rect, double WeightMm, LineStyle Style = LineStyle.Solid, bool Fill = false) : GraphicPrimitive(WeightMm);
}
