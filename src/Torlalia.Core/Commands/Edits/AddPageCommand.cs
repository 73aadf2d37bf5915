/*
 * Adds one new page to the project's page list and takes it off again on undo, publishing
 * PageAdded or PageRemoved.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Adds a new page.</summary>
public sealed class AddPageCommand(int number, string name) : IEditCommand
{
    /// <summary>
    /// The number is stored as given, so the label reads "Add page 4" for number 4.
    /// </summary>
    private readonly Page _page = new(PageId.New(), number, name);

    public PageId PageId => _page.Id;

    public string Label => $"Add page {_page.Number}";

    public void Execute(DocumentContext ctx)
    {
        ctx.Project.PagesMutable.Add(_page);
        ctx.Changes.Publish(new PageAdded(_page.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        ctx.Project.PagesMutable.Remove(_page);
        ctx.Changes.Publish(new PageRemoved(_page.Id));
    }
}
