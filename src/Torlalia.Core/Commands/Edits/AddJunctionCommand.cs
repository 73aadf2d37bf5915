/*
 * Places a junction at a point on one page as an undoable edit, publishing ElementAdded or
 * ElementRemoved for that page.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Inserts a <see cref="Junction"/> on a page.</summary>
public sealed class AddJunctionCommand(PageId pageId, Point2D position) : IEditCommand
{
    /// <summary>
    /// Built once, so execute, undo and redo all add or remove this same object with the same id.
    /// </summary>
    private readonly Junction _junction = new(ElementId.New(), position);

    public ElementId ElementId => _junction.Id;

    public string Label => "Insert junction";

    public void Execute(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Add(_junction);
        ctx.Changes.Publish(new ElementAdded(pageId, _junction.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Remove(_junction);
        ctx.Changes.Publish(new ElementRemoved(pageId, _junction.Id));
    }

    /// <summary>
    /// Looks the page up on every call, so if the page is gone, execute or undo throws rather than
    /// silently editing nothing.
    /// </summary>
    private Page RequirePage(DocumentContext ctx) =>
        ctx.Project.FindPage(pageId) ?? throw new InvalidOperationException($"Page {pageId} not found.");
}
