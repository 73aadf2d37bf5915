/*
 * Edits six properties of one terminal, found by strip id and terminal id, as one undoable step.
 * Execute looks the terminal up, records its current values in the _old fields, writes the values
 * captured at construction and publishes TerminalStripsChanged for the strip. Undo looks the
 * terminal up again and writes the recorded values back. The old values are recorded only by
 * Execute, so Undo needs Execute to have run first on the same instance.
 */
using System;
using System.Linq;
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Updates an existing terminal's number, kind, wire size and the jumper / block
/// grouping flags in one undoable step. The terminal is edited in place, so its Id and
/// strip stay the same.
/// </summary>
public sealed class UpdateTerminalCommand : IEditCommand
{
    private readonly StripId _stripId;
    private readonly TerminalId _terminalId;
    private readonly string _number;
    private readonly TerminalKind _kind;
    private readonly double _csaMm2;
    private readonly bool _jumperToNext;
    private readonly string _blockId;
    private readonly bool _jumperToNextLevel;

    // Snapshot of the pre-execute state so Undo can restore exactly what was there.
    private string _oldNumber = null!;
    private TerminalKind _oldKind;
    private double _oldCsa;
    private bool _oldJumperToNext;
    private string _oldBlockId = null!;
    private bool _oldJumperToNextLevel;

    public UpdateTerminalCommand(StripId stripId, TerminalId terminalId, string number,
        TerminalKind kind, double csaMm2, bool jumperToNext, string blockId,
        bool jumperToNextLevel)
    {
        _stripId = stripId;
        _terminalId = terminalId;
        _number = number;
        _kind = kind;
        _csaMm2 = csaMm2;
        _jumperToNext = jumperToNext;
        _blockId = blockId;
        _jumperToNextLevel = jumperToNextLevel;
    }

    public string Label => "Edit terminal";

    public void Execute(DocumentContext ctx)
    {
        // The terminal is looked up fresh on each call rather than held in a field, so Execute and
        // Undo both act on whatever object the project holds under these ids at that moment.
        var terminal = Require(ctx);
        _oldNumber = terminal.Number;
        _oldKind = terminal.Kind;
        _oldCsa = terminal.CsaMm2;
        _oldJumperToNext = terminal.JumperToNext;
        _oldBlockId = terminal.BlockId;
        _oldJumperToNextLevel = terminal.JumperToNextLevel;

        terminal.Number = _number;
        terminal.Kind = _kind;
        terminal.CsaMm2 = _csaMm2;
        terminal.JumperToNext = _jumperToNext;
        terminal.BlockId = _blockId;
        terminal.JumperToNextLevel = _jumperToNextLevel;

        // One event is sent per call, tagged with the strip id, whichever fields actually changed.
        // It comes after every assignment, so listeners see the finished state.
        ctx.Changes.Publish(new TerminalStripsChanged(_stripId));
    }

    public void Undo(DocumentContext ctx)
    {
        var terminal = Require(ctx);
        terminal.Number = _oldNumber;
        terminal.Kind = _oldKind;
        terminal.CsaMm2 = _oldCsa;
        terminal.JumperToNext = _oldJumperToNext;
        terminal.BlockId = _oldBlockId;
        terminal.JumperToNextLevel = _oldJumperToNextLevel;
        ctx.Changes.Publish(new TerminalStripsChanged(_stripId));
    }

    private Terminal Require(DocumentContext ctx)
    {
        var strip = ctx.Project.TerminalStrips.FirstOrDefault(s => s.Id == _stripId);
        // A missing strip makes ?. yield null, so a missing strip and a missing terminal end in
        // the same exception below.
        var terminal = strip?.Terminals.FirstOrDefault(t => t.Id == _terminalId);
        return terminal ?? throw new InvalidOperationException(
            $"Terminal {_terminalId} not found on strip {_stripId}.");
    }
}
