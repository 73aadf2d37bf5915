using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Bounds;

/// <summary>Computes the page-space bounds of one <see cref="ElementBase" /> subtype.</summary>
public interface IElementBounds
{
    /// <summary>The element type this provider handles.</summary>
    public Type ElementType { get; }

    /// <summary>Returns the smallest upright rectangle enclosing <paramref name="element"/> on its page.</summary>
    public Rect2D Compute(ElementBase element, PageContext ctx);
}
