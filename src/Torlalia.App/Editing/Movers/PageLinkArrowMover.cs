using Torlalia.App.Editing;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Movers;

/// <summary>
/// Page connector drag.
/// </summary>
public sealed class PageLinkArrowMover : IElementMover
{
    public Type ElementType => typeof(PageLinkArrow);

    /// <summary>
    /// Cast assumes the registry only routes elements whose type is PageLinkArrow here.
    /// </summary>
    public Point2D AnchorOf(ElementBase element) => ((PageLinkArrow)element).Position;

    public IPlannedMove Plan(ElementBase element, Point2D deltaMm)
    {
        var arrow = (PageLinkArrow)element;

        // A connector is not re-anchored to a symbol on a drag; it is simply
        // translated.
        return new PageLinkMove(element.Id, arrow.Position + deltaMm);
    }

    /// <summary>
    /// For a reference to the connector itself, the point it is dragged to;
    /// <c>null</c> for a pin reference.
    /// </summary>
    public Point2D? EndTarget(ElementBase element, ConnectionRef reference, PageContext ctx,
        Point2D deltaMm)
    {
        var arrow = (PageLinkArrow)element;

        // A pin reference yields null; any other reference to the connector follows its new
        // position.
        return reference.PinId != null ? null : arrow.Position + deltaMm;
    }
}
