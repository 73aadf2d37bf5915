/*
 * Changes the bounds and name of an existing location outline together. Execute saves the current
 * values and then writes the new ones, and undo writes the saved values back; both publish
 * ElementModified with the "location" key.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Updates an existing <see cref="LocationOutline"/>'s bounds and/or name.</summary>
public sealed class EditLocationOutlineCommand(
    ElementId outlineId,
    Rect2D newBounds,
    string newName,
    string label = "Edit location") : IEditCommand
{
    /// <summary>
    /// Filled only by Execute. Undo therefore needs a prior execute, or it writes a default
    /// rectangle and an empty name.
    /// </summary>
    private Rect2D _oldBounds;
    private string _oldName = "";

    /// <summary>
    /// The caller can rename the undo entry, for example when the same command is used for a move.
    /// </summary>
    public string Label { get; } = label;

    public void Execute(DocumentContext ctx)
    {
        var outline = Require(ctx);
        // The old values are captured on every execute, so redo after undo snapshots the values
        // that undo just restored.
        _oldBounds = outline.Bounds;
        _oldName = outline.Name;
        outline.Bounds = newBounds;
        outline.Name = newName;
        ctx.Changes.Publish(new ElementModified(outlineId, "location"));
    }

    public void Undo(DocumentContext ctx)
    {
        var outline = Require(ctx);
        outline.Bounds = _oldBounds;
        outline.Name = _oldName;
        ctx.Changes.Publish(new ElementModified(outlineId, "location"));
    }

    /// <summary>
    /// Finds the owning page first; an id that is not on a page, or that belongs to another element
    /// type, throws.
    /// </summary>
    private LocationOutline Require(DocumentContext ctx) =>
        (ctx.Project.PageOf(outlineId)?.FindElement(outlineId) as LocationOutline)
        ?? throw new InvalidOperationException($"Location outline {outlineId} not found.");
}
