using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Geometry;

namespace Torlalia.Engine.Bounds;

/// <summary>
/// Answers "where is this element on the page?" by dispatching to the
/// <see cref="IElementBounds"/> provider registered for the element's type.
/// </summary>
public sealed class ElementBoundsRegistry
{
    private readonly Dictionary<Type, IElementBounds> _providers = new();

    /// <summary>
    /// Returns a registry with every standard element registered.
    /// </summary>
    public static ElementBoundsRegistry CreateDefault()
    {
        var registry = new ElementBoundsRegistry();
        registry.Register(new SymbolInstanceBounds());
        registry.Register(new WireBounds());
        registry.Register(new JunctionBounds());
        registry.Register(new TextElementBounds());
        registry.Register(new PageLinkArrowBounds());
        registry.Register(new LocationOutlineBounds());
        return registry;
    }

    /// <summary>Registers a provider.</summary>
    /// <exception cref="InvalidOperationException">
    /// A provider for that element type is already registered.
    /// </exception>
    public void Register(IElementBounds provider)
    {
        // TryAdd keeps the first provider and rejects a second for the same type rather than
        // replacing it.
        if (!_providers.TryAdd(provider.ElementType, provider))
        {
            throw new InvalidOperationException(
                $"Bounds for {provider.ElementType.Name} are already registered.");
        }
    }

    /// <summary>Computes the page-space bounds of <paramref name="element"/>.</summary>
    /// <exception cref="InvalidOperationException">
    /// No provider is registered for the element's type.
    /// </exception>
    public Rect2D Of(ElementBase element, PageContext ctx)
    {
        // The lookup uses the exact runtime type, so a subclass of a registered element type finds
        // no provider and throws.
        if (!_providers.TryGetValue(element.GetType(), out IElementBounds? provider))
        {
            throw new InvalidOperationException(
                $"No bounds provider registered for {element.GetType().Name}.");
        }

        return provider.Compute(element, ctx);
    }
}
