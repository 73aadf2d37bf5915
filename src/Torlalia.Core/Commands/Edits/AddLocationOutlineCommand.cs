/*
 * Draws a named location rectangle on one page as an undoable edit, publishing ElementAdded or
 * ElementRemoved for that page.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Inserts a <see cref="LocationOutline"/> on a page.</summary>
public sealed class AddLocationOutlineCommand(PageId pageId, Rect2D bounds, string name, Point2D? nameOffset = null)
    : IEditCommand
{
    /// <summary>
    /// NameOffset stays null when the caller omits it; the outline is built once and reused on
    /// redo.
    /// </summary>
    private readonly LocationOutline _outline = new(ElementId.New(), bounds, name) { NameOffset = nameOffset };

    public ElementId ElementId => _outline.Id;

    public string Label => "Draw location";

    public void Execute(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Add(_outline);
        ctx.Changes.Publish(new ElementAdded(pageId, _outline.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Remove(_outline);
        ctx.Changes.Publish(new ElementRemoved(pageId, _outline.Id));
    }

    /// <summary>
    /// A missing page makes execute or undo throw instead of doing nothing.
    /// </summary>
    private Page RequirePage(DocumentContext ctx) =>
        ctx.Project.FindPage(pageId) ?? throw new InvalidOperationException($"Page {pageId} not found.");
}
