/*
 * Places a text element on one page as an undoable edit, publishing ElementAdded or ElementRemoved
 * for that page.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Height and rotation steps are stored as given, with no range check here.
/// </summary>
public sealed class AddTextCommand(PageId pageId, Point2D position, string text, double heightMm,
    int rotationSteps = 0) : IEditCommand
{
    /// <summary>
    /// Built once, so redo reinserts the same element with the same id.
    /// </summary>
    private readonly TextElement _text = new(ElementId.New(), position, text, heightMm)
    { RotationSteps = rotationSteps };

    public ElementId ElementId => _text.Id;

    public string Label => "Add text";

    public void Execute(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Add(_text);
        ctx.Changes.Publish(new ElementAdded(pageId, _text.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Remove(_text);
        ctx.Changes.Publish(new ElementRemoved(pageId, _text.Id));
    }

    /// <summary>
    /// A missing page makes execute or undo throw.
    /// </summary>
    private Page RequirePage(DocumentContext ctx) =>
        ctx.Project.FindPage(pageId) ?? throw new InvalidOperationException($"Page {pageId} not found.");
}
