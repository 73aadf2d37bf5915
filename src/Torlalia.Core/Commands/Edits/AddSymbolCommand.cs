/*
 * Places one symbol instance on a page as an undoable edit. The instance, with its new id,
 * definition id and placement, is built in the constructor, so redo reinserts the same object.
 * Execute and undo publish ElementAdded or ElementRemoved for that page.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Instantiates a resolved symbol definition on a page.</summary>
public sealed class AddSymbolCommand : IEditCommand
{
    private readonly PageId _pageId;
    private readonly SymbolInstance _instance;

    public AddSymbolCommand(PageId pageId, SymbolDefId symbolDefId, Placement placement, string? label = null)
    {
        _pageId = pageId;
        _instance = new SymbolInstance(ElementId.New(), symbolDefId, placement);
        // Without a label the symbol definition id is shown, giving "Place " followed by that id.
        Label = label ?? $"Place {symbolDefId}";
    }

    public ElementId ElementId => _instance.Id;

    public string Label { get; }

    public void Execute(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Add(_instance);
        ctx.Changes.Publish(new ElementAdded(_pageId, _instance.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Remove(_instance);
        ctx.Changes.Publish(new ElementRemoved(_pageId, _instance.Id));
    }

    /// <summary>
    /// Looks the page up on each call and throws if it is missing.
    /// </summary>
    private Page RequirePage(DocumentContext ctx) =>
        ctx.Project.FindPage(_pageId) ?? throw new InvalidOperationException($"Page {_pageId} not found.");
}
