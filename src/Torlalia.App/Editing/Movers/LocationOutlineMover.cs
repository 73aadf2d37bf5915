/*
 * Moves location outlines by shifting the top-left corner of their bounds, keeping the width, the
 * height and the name unchanged.
 */
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Movers;

public sealed class LocationOutlineMover : IElementMover
{
    public Type ElementType => typeof(LocationOutline);

    public Point2D AnchorOf(ElementBase element)
    {
        var bounds = ((LocationOutline)element).Bounds;
        // The anchor is the bounds' X, Y corner.
        return new Point2D(bounds.X, bounds.Y);
    }

    public IPlannedMove Plan(ElementBase element, Point2D deltaMm)
    {
        var outline = (LocationOutline)element;
        var bounds = outline.Bounds;
        return new LocationOutlineMove(
            outline.Id,
            new Rect2D(bounds.X + deltaMm.X, bounds.Y + deltaMm.Y, bounds.Width, bounds.Height),
            outline.Name);
    }

    /// <summary>
    /// Returns null for every connection, so wire ends attached to an outline stay anchored while
    /// the outline moves.
    /// </summary>
    public Point2D? EndTarget(ElementBase element, ConnectionRef reference, PageContext ctx, Point2D deltaMm) => null;
}
