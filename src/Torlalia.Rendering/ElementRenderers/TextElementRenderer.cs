using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.ElementRenderers;

/// <summary>
/// Renders a <see cref="TextElement"/>: its text at its baseline-left position, in its height and
/// rotation.
/// </summary>
public sealed class TextElementRenderer : ElementRenderer<TextElement>
{
    protected override void Render(TextElement element, RenderContext context, ISchematicRenderer renderer)
    {
        // Null or empty text draws nothing.
        if (string.IsNullOrEmpty(element.Text))
        {
            return;
        }
        // The glyphs draw on their baseline, the bottom-left corner meeting the position, turned
        // about it by the element's quarter turns.
        renderer.DrawText(
            element.Text,
            element.Position,
            new TextSpec(element.HeightMm, TextAnchor.LeftBaseline, RenderInk.Ink, Bold: false)
            { RotationSteps = element.RotationSteps });
    }
}
