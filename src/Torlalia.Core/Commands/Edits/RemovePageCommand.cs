/*
 * Deletes one page from the project's page list as an undoable edit, then renumbers the remaining
 * pages by position. Execute records the page object, its list index and every page's prior
 * number. Undo reinserts the same object at that index and writes the saved numbers back, so the
 * original numbering returns as it was. Both directions publish a page-level event followed by
 * PagesReordered.
 */
using System;
using System.Linq;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Remove a page (§23.3 minimal project management). Elements on the page go with it — callers must
/// warn about cross-references elsewhere.
/// </summary>
public sealed class RemovePageCommand : IEditCommand
{
    private readonly PageId _pageId;
    private Page? _removed;
    private int _index;
    private int[] _oldNumbers = [];

    public RemovePageCommand(PageId pageId) => _pageId = pageId;

    public string Label => "Delete page";

    public void Execute(DocumentContext ctx)
    {
        var pages = ctx.Project.PagesMutable;
        // Refuses to remove the last page, so a project never ends up with zero pages; with two
        // pages, one may still be removed.
        if (pages.Count <= 1)
        {
            throw new InvalidOperationException("A project must keep at least one page.");
        }

        _index = pages.FindIndex(p => p.Id == _pageId);
        if (_index < 0)
        {
            throw new InvalidOperationException($"Page {_pageId} not found.");
        }

        // Captured before removal, one number per page in original order; Undo writes these back
        // by position once reinsertion has restored the original count.
        _oldNumbers = pages.Select(p => p.Number).ToArray();
        _removed = pages[_index];
        pages.RemoveAt(_index);
        // Renumbering goes by position: removing the second of pages numbered 1,2,3 leaves pages 1
        // and 3, which become 1 and 2.
        for (var i = 0; i < pages.Count; i++)
        {
            pages[i].Number = i + 1;
        }

        ctx.Changes.Publish(new PageRemoved(_pageId));
        ctx.Changes.Publish(new PagesReordered());
    }

    public void Undo(DocumentContext ctx)
    {
        var pages = ctx.Project.PagesMutable;
        // Math.Min keeps the insert index within the list if it has shrunk since Execute;
        // otherwise the page returns to its old slot.
        pages.Insert(Math.Min(_index, pages.Count), _removed!);
        for (var i = 0; i < pages.Count; i++)
        {
            pages[i].Number = _oldNumbers[i];
        }

        ctx.Changes.Publish(new PageAdded(_pageId));
        ctx.Changes.Publish(new PagesReordered());
    }
}
