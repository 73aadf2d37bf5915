using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Geometry;

namespace Torlalia.Engine.Bounds;

/// <summary>A wire carries its geometry itself, so its bounds are its vertices' enclosing rectangle.</summary>
public sealed class WireBounds : IElementBounds
{
    /// <inheritdoc />
    public Type ElementType => typeof(Wire);

    /// <inheritdoc />
    public Rect2D Compute(ElementBase element, PageContext ctx) => Of((Wire)element);

    /// <summary>The smallest rectangle enclosing <paramref name="wire"/>'s vertices.</summary>
    public static Rect2D Of(Wire wire) => GeometryMath.EnclosingRect(wire.Vertices);
}
