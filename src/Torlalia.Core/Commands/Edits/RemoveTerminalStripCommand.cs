/*
 * Removes a whole terminal strip object from the project and keeps it with its index, so Undo can
 * reinsert the same strip; both directions publish TerminalStripsChanged with the strip id.
 */
using System;
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class RemoveTerminalStripCommand : IEditCommand
{
    private readonly StripId _id;
    private TerminalStrip? _removed;
    private int _index;

    public RemoveTerminalStripCommand(StripId stripId) => _id = stripId;

    public string Label => "Delete strip";

    public void Execute(DocumentContext ctx)
    {
        var strips = ctx.Project.TerminalStripsMutable;
        // Throws for an unknown id before any state is recorded.
        _index = strips.FindIndex(s => s.Id == _id);
        if (_index < 0)
        {
            throw new InvalidOperationException($"Terminal strip {_id} not found.");
        }

        _removed = strips[_index];
        strips.RemoveAt(_index);
        ctx.Changes.Publish(new TerminalStripsChanged(_id));
    }

    public void Undo(DocumentContext ctx)
    {
        var strips = ctx.Project.TerminalStripsMutable;
        // Math.Min keeps the insert index within 0..Count.
        strips.Insert(Math.Min(_index, strips.Count), _removed!);
        ctx.Changes.Publish(new TerminalStripsChanged(_id));
    }
}
