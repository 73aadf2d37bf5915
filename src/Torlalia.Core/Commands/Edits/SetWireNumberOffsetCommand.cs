/*
 * Execute stores the wire's current label offset, including a null default, before assigning the
 * new one, and Undo restores it. Both publish the same wire-number change kind that is used when
 * the number text itself changes.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Moves the wire number label relative to the wire. A null offset returns the label to
/// its default position.
/// </summary>
public sealed class SetWireNumberOffsetCommand : IEditCommand
{
    private readonly ElementId _wireId;
    private readonly Point2D? _newOffset;
    /// <summary>
    /// Null is a valid saved value: undoing an offset set on a label still at its default position
    /// returns the label to the default.
    /// </summary>
    private Point2D? _oldOffset;

    public SetWireNumberOffsetCommand(ElementId wireId, Point2D? offset, string label = "Move wire number")
    {
        _wireId = wireId;
        _newOffset = offset;
        Label = label;
    }

    public string Label { get; }

    public void Execute(DocumentContext ctx)
    {
        Wire wire = Require(ctx);
        _oldOffset = wire.WireNumberOffset;
        wire.WireNumberOffset = _newOffset;
        ctx.Changes.Publish(new ElementModified(_wireId, "wire-number"));
    }

    public void Undo(DocumentContext ctx)
    {
        Require(ctx).WireNumberOffset = _oldOffset;
        ctx.Changes.Publish(new ElementModified(_wireId, "wire-number"));
    }

    private Wire Require(DocumentContext ctx)
        => ctx.Project.PageOf(_wireId)?.FindElement(_wireId) as Wire
           ?? throw new InvalidOperationException($"Wire {_wireId} not found.");
}
