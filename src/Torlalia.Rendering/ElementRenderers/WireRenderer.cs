using Torlalia.Core.Documents;

namespace Torlalia.Rendering.ElementRenderers;

/// <summary>
/// Renders a <see cref="Wire"/>: one open polyline along its vertices through <see cref="RenderContext.ResolveWireStroke"/>,
/// and its number caption.
/// </summary>
public sealed class WireRenderer : ElementRenderer<Wire>
{
    /// <summary>The wire number caption's height in mm.</summary>
    public const double WireNumberHeightMm = 2.5;

    /// <summary>The clearance in mm between the wire and its number: clear of the longest segment, centred
    /// above it.</summary>
    public const double WireNumberGapMm = 1.5;

    protected override void Render(Wire element, RenderContext context, ISchematicRenderer renderer)
    {
        var vertices = element.Vertices;
        // With fewer than two vertices, neither the line nor the number is drawn.
        if (vertices.Count < 2)
        {
            return;
        }
        // The context picks the stroke for each wire, so the colour and weight are not fixed here.
        renderer.DrawPolyline(vertices, context.ResolveWireStroke(element));
        // The wire number: the one attribute text of a wire, a centred caption above its longest segment —
        // shifted by the element's nudge. WireNumberLayout is the single definition shared with the hit tester.
        if (WireNumberLayout.For(element) is { } text)
        {
            renderer.DrawText(text.Text, text.At, new TextSpec(text.HeightMm, text.Anchor, RenderInk.Ink, Bold: false));
        }
    }
}
