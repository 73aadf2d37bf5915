/*
 * Deletes one element from a page and keeps the removed object and its list position, so undo can
 * put the same object back at that position and publish ElementAdded.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Removes an element from a page; undo restores it at its original index.</summary>
public sealed class RemoveElementCommand(PageId pageId, ElementId elementId) : IEditCommand
{
    /// <summary>
    /// Kept between execute and undo; -1 means execute has not found an element yet.
    /// </summary>
    private ElementBase? _removed;
    private int _index = -1;

    public string Label => "Delete";

    public void Execute(DocumentContext ctx)
    {
        var page = RequirePage(ctx);
        // Finds the element by id; if none matches, execute throws before anything is removed.
        _index = page.ElementsMutable.FindIndex(e => e.Id == elementId);
        if (_index < 0)
            throw new InvalidOperationException($"Element {elementId} not found on page {pageId}.");
        _removed = page.ElementsMutable[_index];
        page.ElementsMutable.RemoveAt(_index);
        ctx.Changes.Publish(new ElementRemoved(pageId, elementId));
    }

    public void Undo(DocumentContext ctx)
    {
        var page = RequirePage(ctx);
        // The index is capped at the current count: if it was 5 but the page now holds 3 elements,
        // the element goes back at the end, position 3.
        page.ElementsMutable.Insert(Math.Min(_index, page.ElementsMutable.Count), _removed!);
        ctx.Changes.Publish(new ElementAdded(pageId, elementId));
    }

    private Page RequirePage(DocumentContext ctx) =>
        ctx.Project.FindPage(pageId) ?? throw new InvalidOperationException($"Page {pageId} not found.");
}
