/*
 * Changes a page's size, orientation, grid reference and template together as one undoable edit.
 * Execute looks the page up by id, saves all four current values into the old-value fields, writes
 * the new ones and publishes a page-setup PageModified. Undo writes the saved values back and
 * publishes the same event. Execute must run before Undo, because until then the old-value fields
 * hold only their defaults.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class SetPageSetupCommand : IEditCommand
{
    private readonly PageId _pageId;
    private readonly PageSize _newSize;
    private readonly PageOrientation _newOrientation;
    private readonly GridRefSpec? _newGridRef;
    private readonly string? _newTemplateId;

    /// <summary>
    /// Only Execute fills these. A later Execute on redo overwrites them with whatever the page
    /// holds at that moment.
    /// </summary>
    private PageSize _oldSize;
    private PageOrientation _oldOrientation;
    private GridRefSpec? _oldGridRef;
    private string? _oldTemplateId;

    public SetPageSetupCommand(PageId pageId, PageSize size, PageOrientation orientation,
        GridRefSpec? gridRef, string? templateId)
    {
        _pageId = pageId;
        _newSize = size;
        _newOrientation = orientation;
        _newGridRef = gridRef;
        _newTemplateId = templateId;
    }

    public string Label => "Page setup";

    public void Execute(DocumentContext ctx)
    {
        var page = Require(ctx);
        _oldSize = page.Size;
        _oldOrientation = page.Orientation;
        _oldGridRef = page.GridRef;
        _oldTemplateId = page.TemplateId;

        page.Size = _newSize;
        page.Orientation = _newOrientation;
        page.GridRef = _newGridRef;
        page.TemplateId = _newTemplateId;
        ctx.Changes.Publish(new PageModified(_pageId, "page-setup"));
    }

    public void Undo(DocumentContext ctx)
    {
        var page = Require(ctx);
        page.Size = _oldSize;
        page.Orientation = _oldOrientation;
        page.GridRef = _oldGridRef;
        page.TemplateId = _oldTemplateId;
        ctx.Changes.Publish(new PageModified(_pageId, "page-setup"));
    }

    private Page Require(DocumentContext ctx)
        => ctx.Project.FindPage(_pageId) ?? throw new InvalidOperationException($"Page {_pageId} not found.");
}
