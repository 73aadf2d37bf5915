using System;
using Torlalia.Core.Documents;

namespace Torlalia.Rendering;

/// <summary>
/// Renders one <see cref="ElementBase"/> kind onto an <see cref="ISchematicRenderer"/>.
/// </summary>
/// <remarks>
/// One renderer per element kind, looked up by <see cref="ElementType"/>.
/// </remarks>
public interface IElementRenderer
{
    /// <summary>The element kind this renders — the registry key.</summary>
    Type ElementType { get; }

    /// <summary>Renders <paramref name="element"/> in its local (page) coordinates.</summary>
    void Render(ElementBase element, RenderContext context, ISchematicRenderer renderer);
}

/// <summary>
/// Standard ink constants, hex CSS colours — the paper is white, the ink black.
/// </summary>
public static class RenderInk
{
    /// <summary>The schematic ink, also the wire colour and the attribute-text colour.</summary>
    public const string Ink = "#000000";

    /// <summary>
    /// A rendering warning's ink: magenta, distinct from every page's black ink.
    /// </summary>
    public const string Missing = "#FF00FF";
}
