/*
 * Edits a page connector's link group and direction as one undoable edit, and publishes a
 * page-link ElementModified after both Execute and Undo. The arrow is found through the page
 * holding the id and must be a PageLinkArrow.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class UpdatePageLinkArrowCommand : IEditCommand
{
    private readonly ElementId _arrowId;
    private readonly string _linkGroupId;
    private readonly LinkDirection _direction;
    private string _oldLinkGroupId = "";
    private LinkDirection _oldDirection;

    public UpdatePageLinkArrowCommand(ElementId arrowId, string linkGroupId, LinkDirection direction)
    {
        _arrowId = arrowId;
        _linkGroupId = linkGroupId;
        _direction = direction;
    }

    public string Label => "Edit page connector";

    public void Execute(DocumentContext ctx)
    {
        PageLinkArrow arrow = Require(ctx);
        _oldLinkGroupId = arrow.LinkGroupId;
        _oldDirection = arrow.Direction;
        // The new group id is trimmed before it is stored, but Undo restores the old one exactly.
        // So "  A1 " is stored as "A1", and undo brings back whatever was stored before.
        arrow.LinkGroupId = _linkGroupId.Trim();
        arrow.Direction = _direction;
        ctx.Changes.Publish(new ElementModified(_arrowId, "page-link"));
    }

    public void Undo(DocumentContext ctx)
    {
        PageLinkArrow arrow = Require(ctx);
        arrow.LinkGroupId = _oldLinkGroupId;
        arrow.Direction = _oldDirection;
        ctx.Changes.Publish(new ElementModified(_arrowId, "page-link"));
    }

    private PageLinkArrow Require(DocumentContext ctx)
        => ctx.Project.PageOf(_arrowId)?.FindElement(_arrowId) as PageLinkArrow
           ?? throw new InvalidOperationException($"Page connector {_arrowId} not found.");
}
