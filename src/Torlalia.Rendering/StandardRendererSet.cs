/*
 * Builds a new registry per call and registers six renderers, one per element type.
 */
using Torlalia.Rendering.ElementRenderers;

namespace Torlalia.Rendering;

/// <summary>The standard renderer set, one renderer per element type.</summary>
public static class StandardRendererSet
{
    public static ElementRendererRegistry CreateRegistry()
    {
        var registry = new ElementRendererRegistry();
        // Register throws if a type already has a renderer, so a second renderer for a type fails
        // here rather than silently replacing the first.
        registry.Register(new SymbolInstanceRenderer());
        registry.Register(new WireRenderer());
        registry.Register(new JunctionRenderer());
        registry.Register(new TextElementRenderer());
        registry.Register(new PageLinkArrowRenderer());
        registry.Register(new LocationOutlineRenderer());
        return registry;
    }
}
