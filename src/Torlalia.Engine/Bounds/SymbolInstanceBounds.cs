using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Geometry;

namespace Torlalia.Engine.Bounds;

/// <summary>
/// A symbol instance body is the definition's bounds in symbol-local
/// coordinates, moved, mirrored and rotated by the instance's placement: the
/// result is the smallest upright rectangle enclosing where those corners land.
/// </summary>
public sealed class SymbolInstanceBounds : IElementBounds
{
    /// <inheritdoc />
    public Type ElementType => typeof(SymbolInstance);

    /// <inheritdoc />
    public Rect2D Compute(ElementBase element, PageContext ctx) =>
        Of((SymbolInstance)element, ctx);

    /// <summary>
    /// Resolves the instance's definition through <paramref name="ctx"/> and
    /// returns its bounds, placed.
    /// </summary>
    public static Rect2D Of(SymbolInstance instance, PageContext ctx) =>
        Of(ctx.ResolveSymbol(instance.SymbolDefId), instance.Placement);

    /// <summary>The bounds of <paramref name="localRect"/> placed by <paramref name="placement"/>.</summary>
    public static Rect2D Of(Rect2D localRect, Placement placement) =>
        GeometryMath.EnclosingRect([
            placement.Apply(new Point2D(localRect.X, localRect.Y)),
            placement.Apply(new Point2D(localRect.Right, localRect.Y)),
            placement.Apply(new Point2D(localRect.Right, localRect.Bottom)),
            placement.Apply(new Point2D(localRect.X, localRect.Bottom))]);

    /// <summary>The bounds of definition <paramref name="definition"/> placed by <paramref name="placement"/>.</summary>
    public static Rect2D Of(SymbolDefinition definition, Placement placement) =>
        Of(definition.Bounds, placement);
}
