/*
 * Sets a page's name, stores the old name for Undo, and publishes PageModified with the "name"
 * aspect in both directions.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Rename a page.</summary>
public sealed class RenamePageCommand : IEditCommand
{
    private readonly PageId _pageId;
    private readonly string _newName;
    private string? _oldName;

    public RenamePageCommand(PageId pageId, string newName)
    {
        _pageId = pageId;
        _newName = newName;
    }

    public string Label => "Rename page to " + _newName;

    public void Execute(DocumentContext ctx)
    {
        // A missing page throws here, before the old name is recorded.
        var page = ctx.Project.FindPage(_pageId)
            ?? throw new InvalidOperationException($"Page {_pageId} not found.");
        // Read on every Execute, so a redo stores the name current at that moment.
        _oldName = page.Name;
        page.Name = _newName;
        ctx.Changes.Publish(new PageModified(_pageId, "name"));
    }

    public void Undo(DocumentContext ctx)
    {
        ctx.Project.FindPage(_pageId)!.Name = _oldName!;
        ctx.Changes.Publish(new PageModified(_pageId, "name"));
    }
}
