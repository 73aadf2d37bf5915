using System;
using System.Collections.Generic;
using Torlalia.Core.Documents;

namespace Torlalia.Rendering;

/// <summary>The single place behaviour is selected by element type. Each element type has exactly one
/// renderer; the registry refuses a second renderer for a type that is already registered.</summary>
public sealed class ElementRendererRegistry
{
    private readonly Dictionary<Type, IElementRenderer> _renderers = new();

    public void Register(IElementRenderer renderer)
    {
        // TryAdd returns false for a type already present, so a second renderer throws instead of
        // silently replacing the first.
        if (!_renderers.TryAdd(renderer.ElementType, renderer))
            throw new InvalidOperationException($"A renderer for {renderer.ElementType.Name} is already registered.");
    }

    public void Render(ElementBase element, RenderContext context, ISchematicRenderer renderer)
    {
        // Lookup is by exact runtime type, so a subclass of a registered element type finds no
        // renderer and throws.
        if (!_renderers.TryGetValue(element.GetType(), out var found))
            throw new InvalidOperationException($"No renderer registered for {element.GetType().Name}.");
        found.Render(element, context, renderer);
    }

    public void RenderPage(RenderContext context, ISchematicRenderer renderer)
    {
        // Elements render in page order; the first element without a renderer throws and stops the
        // rest of the page.
        foreach (var element in context.Page.Elements)
            Render(element, context, renderer);
    }
}
