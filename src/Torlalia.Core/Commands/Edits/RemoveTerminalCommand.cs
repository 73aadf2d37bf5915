/*
 * Removes one terminal from a given terminal strip as an undoable edit. Require looks the strip up
 * by id for both Execute and Undo, and throws if the strip is gone. Execute records the removed
 * terminal and its position, and Undo reinserts it there. Both publish TerminalStripsChanged for
 * the strip, not for the terminal.
 */
using System;
using System.Linq;
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class RemoveTerminalCommand : IEditCommand
{
    private readonly StripId _stripId;
    private readonly TerminalId _terminalId;
    private Terminal? _removed;
    private int _index;

    public RemoveTerminalCommand(StripId stripId, TerminalId terminalId)
    {
        _stripId = stripId;
        _terminalId = terminalId;
    }

    public string Label => "Remove terminal";

    public void Execute(DocumentContext ctx)
    {
        var strip = Require(ctx);
        // A terminal id that is absent on this strip throws, even if another strip holds it.
        _index = strip.TerminalsMutable.FindIndex(t => t.Id == _terminalId);
        if (_index < 0)
        {
            throw new InvalidOperationException($"Terminal {_terminalId} not found on strip {_stripId}.");
        }

        _removed = strip.TerminalsMutable[_index];
        strip.TerminalsMutable.RemoveAt(_index);
        ctx.Changes.Publish(new TerminalStripsChanged(_stripId));
    }

    public void Undo(DocumentContext ctx)
    {
        var strip = Require(ctx);
        // Clamped to the count, so a strip that has shrunk since Execute gets the terminal back at
        // its end.
        strip.TerminalsMutable.Insert(Math.Min(_index, strip.TerminalsMutable.Count), _removed!);
        ctx.Changes.Publish(new TerminalStripsChanged(_stripId));
    }

    private TerminalStrip Require(DocumentContext ctx)
        => ctx.Project.TerminalStrips.FirstOrDefault(s => s.Id == _stripId)
           ?? throw new InvalidOperationException($"Terminal strip {_stripId} not found.");
}
