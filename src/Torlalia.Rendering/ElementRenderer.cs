using System;
using Torlalia.Core.Documents;

namespace Torlalia.Rendering;

/// <summary>One element type's renderer, bound once to its element type. It draws only through
/// the <see cref="ISchematicRenderer"/> it is given.</summary>
public abstract class ElementRenderer<TElement> : IElementRenderer where TElement : ElementBase
{
    public Type ElementType => typeof(TElement);

    protected abstract void Render(TElement element, RenderContext context, ISchematicRenderer renderer);

    /// <summary>
    /// The cast throws for any other element type; the registry only routes here on an exact type
    /// match.
    /// </summary>
    public void Render(ElementBase element, RenderContext context, ISchematicRenderer renderer)
        => Render((TElement)element, context, renderer);
}
