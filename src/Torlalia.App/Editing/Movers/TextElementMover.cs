/*
 * Plans text drags by shifting the position by the delta and carrying the current text, height and
 * rotation into the move unchanged.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Movers;

public sealed class TextElementMover : IElementMover
{
    public Type ElementType => typeof(TextElement);

    public Point2D AnchorOf(ElementBase element) => ((TextElement)element).Position;

    public IPlannedMove Plan(ElementBase element, Point2D deltaMm)
    {
        var text = (TextElement)element;
        return new TextMove(text.Id, text.Position + deltaMm, text.Text, text.HeightMm, text.RotationSteps);
    }

    /// <summary>
    /// No connection end follows a text element, whatever the reference, so this is always null.
    /// </summary>
    public Point2D? EndTarget(ElementBase element, ConnectionRef reference, PageContext ctx, Point2D deltaMm) => null;
}
