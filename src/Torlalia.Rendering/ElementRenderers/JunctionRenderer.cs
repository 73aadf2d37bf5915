using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.ElementRenderers;

/// <summary>Draws an explicit wire junction as a filled black dot.</summary>
public sealed class JunctionRenderer : ElementRenderer<Junction>
{
    /// <summary>Dot radius, in sheet millimetres.</summary>
    public const double RadiusMm = 0.7;

    /// <summary>The dot's outline weight, in sheet millimetres.</summary>
    public const double WeightMm = 0.35;

    /// <summary>
    /// The dot is filled and outlined in the same black, so the stroke adds half its weight to the
    /// radius: 0.7 + 0.175 = 0.875 mm.
    /// </summary>
    protected override void Render(Junction element, RenderContext context, ISchematicRenderer renderer) =>
        renderer.DrawCircle(element.Position, RadiusMm, new StrokeSpec(RenderInk.Ink, WeightMm, LineStyle.Solid), RenderInk.Ink);
}
