/*
 * Inserts a single off-page connector arrow on one page as an undoable edit, publishing
 * ElementAdded or ElementRemoved for that page.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Inserts one end of a linked off-page arrow pair.</summary>
public sealed class AddPageLinkArrowCommand(
    PageId pageId,
    Point2D position,
    LinkDirection direction,
    string linkGroupId) : IEditCommand
{
    /// <summary>
    /// linkGroupId is stored unchanged on the arrow. This command inserts only this one end, so the
    /// other end of the pair needs its own command.
    /// </summary>
    private readonly PageLinkArrow _arrow = new(ElementId.New(), position, direction, linkGroupId);

    public ElementId ElementId => _arrow.Id;

    public string Label => "Insert page connector";

    public void Execute(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Add(_arrow);
        ctx.Changes.Publish(new ElementAdded(pageId, _arrow.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Remove(_arrow);
        ctx.Changes.Publish(new ElementRemoved(pageId, _arrow.Id));
    }

    /// <summary>
    /// A missing page makes execute or undo throw.
    /// </summary>
    private Page RequirePage(DocumentContext ctx) =>
        ctx.Project.FindPage(pageId) ?? throw new InvalidOperationException($"Page {pageId} not found.");
}
