/*
 * Sets or clears the name-text offset of a location outline and saves the previous offset, which
 * may be null, for Undo; both directions publish ElementModified with the "location-name" aspect.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Move a location name text off its default spot — the user's own choice, undoable. Null clears the
/// override.
/// </summary>
public sealed class SetLocationNameOffsetCommand : IEditCommand
{
    private readonly ElementId _outlineId;
    private readonly Point2D? _offset;
    private readonly string _label;
    private Point2D? _old;

    public SetLocationNameOffsetCommand(ElementId outlineId, Point2D? offset, string label = "Move location name")
    {
        _outlineId = outlineId;
        _offset = offset;
        _label = label;
    }

    public string Label => _label;

    public void Execute(DocumentContext ctx)
    {
        var outline = Require(ctx);
        _old = outline.NameOffset;
        // Null is assigned directly, so unlike the label commands there is no separate removal
        // path, and Undo likewise writes back a null old value.
        outline.NameOffset = _offset;
        ctx.Changes.Publish(new ElementModified(_outlineId, "location-name"));
    }

    public void Undo(DocumentContext ctx)
    {
        Require(ctx).NameOffset = _old;
        ctx.Changes.Publish(new ElementModified(_outlineId, "location-name"));
    }

    private LocationOutline Require(DocumentContext ctx)
    {
        // Looks up the page first, then the element; an element of another type with this id
        // throws the same not-found error.
        return ctx.Project.PageOf(_outlineId)?.FindElement(_outlineId) as LocationOutline
            ?? throw new InvalidOperationException($"Location outline {_outlineId} not found.");
    }
}
