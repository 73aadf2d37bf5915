/*
 * Changes a wire's style as one undoable edit. Execute finds the wire, keeps its current Style,
 * assigns the new one and publishes a style ElementModified. Undo assigns the kept style back with
 * the same event.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class SetWireStyleCommand : IEditCommand
{
    private readonly ElementId _wireId;
    private readonly WireStyle _newStyle;
    private WireStyle _oldStyle;

    public SetWireStyleCommand(ElementId wireId, WireStyle newStyle)
    {
        _wireId = wireId;
        _newStyle = newStyle;
    }

    public string Label => "Wire type";

    public void Execute(DocumentContext ctx)
    {
        Wire wire = Require(ctx);
        _oldStyle = wire.Style;
        wire.Style = _newStyle;
        ctx.Changes.Publish(new ElementModified(_wireId, "style"));
    }

    public void Undo(DocumentContext ctx)
    {
        Require(ctx).Style = _oldStyle;
        ctx.Changes.Publish(new ElementModified(_wireId, "style"));
    }

    /// <summary>
    /// Throws InvalidOperationException when the id is missing or names an element that is not a
    /// Wire.
    /// </summary>
    private Wire Require(DocumentContext ctx)
        => ctx.Project.PageOf(_wireId)?.FindElement(_wireId) as Wire
           ?? throw new InvalidOperationException($"Wire {_wireId} not found.");
}
