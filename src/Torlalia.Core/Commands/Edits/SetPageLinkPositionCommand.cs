/*
 * Moves a page connector arrow by replacing its Position and keeps the previous one for Undo. Only
 * that property is written. Both directions publish ElementModified with "position", as the
 * junction move does.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Move a page connector to a new position (R33.2). Element identity and IDs are untouched (R33.10);
/// only geometry changes.
/// </summary>
public sealed class SetPageLinkPositionCommand : IEditCommand
{
    private readonly ElementId _arrowId;
    private readonly Point2D _newPosition;
    private readonly string _label;
    private Point2D _oldPosition;

    public SetPageLinkPositionCommand(ElementId arrowId, Point2D newPosition, string label = "Move connector")
    {
        _arrowId = arrowId;
        _newPosition = newPosition;
        _label = label;
    }

    public string Label => _label;

    public void Execute(DocumentContext ctx)
    {
        var arrow = Require(ctx);
        // Recorded on every Execute, so a redo after undo stores the position current at that
        // moment.
        _oldPosition = arrow.Position;
        arrow.Position = _newPosition;
        ctx.Changes.Publish(new ElementModified(_arrowId, "position"));
    }

    public void Undo(DocumentContext ctx)
    {
        Require(ctx).Position = _oldPosition;
        ctx.Changes.Publish(new ElementModified(_arrowId, "position"));
    }

    private PageLinkArrow Require(DocumentContext ctx)
    {
        // A null page or an element that is not a PageLinkArrow both end in the not-found
        // exception.
        return ctx.Project.PageOf(_arrowId)?.FindElement(_arrowId) as PageLinkArrow
            ?? throw new InvalidOperationException($"Page connector {_arrowId} not found.");
    }
}
