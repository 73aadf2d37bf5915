/*
 * Sets or clears a wire's number as one undoable edit. Execute saves the current number and writes
 * the new one, which may be null, and Undo writes the saved one back. Both publish a wire-number
 * ElementModified.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class SetWireNumberCommand : IEditCommand
{
    private readonly ElementId _wireId;
    private readonly string? _newNumber;
    private string? _oldNumber;

    public SetWireNumberCommand(ElementId wireId, string? newNumber)
    {
        _wireId = wireId;
        _newNumber = newNumber;
    }

    public string Label => "Set wire number";

    public void Execute(DocumentContext ctx)
    {
        Wire wire = Require(ctx);
        _oldNumber = wire.WireNumber;
        wire.WireNumber = _newNumber;
        ctx.Changes.Publish(new ElementModified(_wireId, "wire-number"));
    }

    public void Undo(DocumentContext ctx)
    {
        Require(ctx).WireNumber = _oldNumber;
        ctx.Changes.Publish(new ElementModified(_wireId, "wire-number"));
    }

    /// <summary>
    /// Throws if no page holds the id or if the element is not a Wire.
    /// </summary>
    private Wire Require(DocumentContext ctx)
        => ctx.Project.PageOf(_wireId)?.FindElement(_wireId) as Wire
           ?? throw new InvalidOperationException($"Wire {_wireId} not found.");
}
