using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Geometry;

namespace Torlalia.Engine.Bounds;

/// <summary>
/// A location outline stores its own page-space bounds, so they are the
/// outline's bounds verbatim.
/// </summary>
public sealed class LocationOutlineBounds : IElementBounds
{
    /// <inheritdoc />
    public Type ElementType => typeof(LocationOutline);

    /// <inheritdoc />
    public Rect2D Compute(ElementBase element, PageContext ctx) =>
        ((LocationOutline)element).Bounds;
}
