using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Geometry;

namespace Torlalia.Engine.Bounds;

/// <summary>A junction is a point, so its bounds are the degenerate rectangle at its position.</summary>
public sealed class JunctionBounds : IElementBounds
{
    /// <inheritdoc />
    public Type ElementType => typeof(Junction);

    /// <inheritdoc />
    public Rect2D Compute(ElementBase element, PageContext ctx) =>
        Of(((Junction)element).Position);

    /// <summary>The degenerate bounds of a junction at <paramref name="position"/>.</summary>
    public static Rect2D Of(Point2D position) => new(position.X, position.Y, 0d, 0d);
}
