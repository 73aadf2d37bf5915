/*
 * Places text at a point with a height in millimetres, passing zero as the base line weight.
 */
using System.Linq.Expressions;

namespace Torlalia.Core.Symbols
{
    public sealed record TextPrimitive(Torlalia.Core.Geometry.Point2D At, string Text, double HeightMm) : GraphicPrimitive(0);
}
