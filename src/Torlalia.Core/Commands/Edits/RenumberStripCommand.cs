/*
 * Applies a list of terminal-id and number pairs to one strip's terminals as a single edit.
 * Execute builds a dictionary of the strip's terminals keyed by id, snapshots the current number
 * of each listed terminal, then writes the new numbers. Undo writes the snapshot back. Terminals
 * not in the list keep their numbers.
 */
using System.Collections.Generic;
using System.Linq;
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Renumber a strip's terminals in one undoable step.
/// </summary>
public sealed class RenumberStripCommand : IEditCommand
{
    private readonly StripId _stripId;
    private readonly IReadOnlyList<(TerminalId Terminal, string Number)> _newNumbers;
    private (TerminalId Terminal, string Number)[] _oldNumbers = [];

    public RenumberStripCommand(StripId stripId, IReadOnlyList<(TerminalId Terminal, string Number)> newNumbers)
    {
        _stripId = stripId;
        _newNumbers = newNumbers;
    }

    public string Label => "Renumber strip";

    public void Execute(DocumentContext ctx)
    {
        var strip = Require(ctx);
        // ToDictionary throws if two terminals share an id.
        var byId = strip.Terminals.ToDictionary(t => t.Id);

        // Materialised with ToArray before any write, so an id not on this strip throws
        // KeyNotFoundException before any number changes, and a terminal listed twice gets its
        // original number in both snapshot entries.
        _oldNumbers = _newNumbers.Select(n => (n.Terminal, byId[n.Terminal].Number)).ToArray();
        foreach (var (terminal, number) in _newNumbers)
        {
            byId[terminal].Number = number;
        }

        ctx.Changes.Publish(new TerminalStripsChanged(_stripId));
    }

    public void Undo(DocumentContext ctx)
    {
        var byId = Require(ctx).Terminals.ToDictionary(t => t.Id);
        foreach (var (terminal, number) in _oldNumbers)
        {
            byId[terminal].Number = number;
        }

        ctx.Changes.Publish(new TerminalStripsChanged(_stripId));
    }

    private TerminalStrip Require(DocumentContext ctx)
        => ctx.Project.TerminalStrips.FirstOrDefault(s => s.Id == _stripId)
           ?? throw new System.InvalidOperationException($"Terminal strip {_stripId} not found.");
}
