/*
 * Moves one page to a new index in the page list and renumbers all pages by position. Execute
 * records the page's old index and every page's previous number. Undo finds where the page now
 * sits, moves it back to the old index and restores the saved numbers in order. PagesReordered is
 * published in both directions.
 */
using System;
using System.Linq;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Move a page to a new position and renumber (§23.3).
/// </summary>
public sealed class ReorderPagesCommand : IEditCommand
{
    private readonly PageId _pageId;
    private readonly int _newIndex;
    private int _oldIndex;
    private int[] _oldNumbers = [];

    public ReorderPagesCommand(PageId pageId, int newIndex)
    {
        _pageId = pageId;
        _newIndex = newIndex;
    }

    public string Label => "Reorder pages";

    public void Execute(DocumentContext ctx)
    {
        var pages = ctx.Project.PagesMutable;
        _oldIndex = pages.FindIndex(p => p.Id == _pageId);
        if (_oldIndex < 0)
        {
            throw new InvalidOperationException($"Page {_pageId} not found.");
        }

        _oldNumbers = pages.Select(p => p.Number).ToArray();
        var page = pages[_oldIndex];
        pages.RemoveAt(_oldIndex);
        // The target is clamped to 0..Count after removal: moving the first of four pages to index
        // 10 puts it at index 3, the last place.
        pages.Insert(Math.Clamp(_newIndex, 0, pages.Count), page);
        for (var i = 0; i < pages.Count; i++)
        {
            pages[i].Number = i + 1;
        }

        ctx.Changes.Publish(new PagesReordered());
    }

    public void Undo(DocumentContext ctx)
    {
        var pages = ctx.Project.PagesMutable;
        // Searched again instead of reusing the clamped target, because the page's actual current
        // position is what has to be undone.
        var index = pages.FindIndex(p => p.Id == _pageId);
        var page = pages[index];
        pages.RemoveAt(index);
        pages.Insert(_oldIndex, page);
        for (var i = 0; i < pages.Count; i++)
        {
            pages[i].Number = _oldNumbers[i];
        }

        ctx.Changes.Publish(new PagesReordered());
    }
}
