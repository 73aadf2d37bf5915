/*
 * Adds one terminal to an existing strip and removes it again on undo. The terminal and its
 * settings are built once when the command is created. Execute picks an insert position from the
 * optional index, and both directions publish TerminalStripsChanged for the strip.
 */
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Adds a terminal to a strip, optionally at a specific index (terminal-strip editor).</summary>
public sealed class AddTerminalCommand(
    StripId stripId,
    string number,
    TerminalKind kind = TerminalKind.FeedThrough,
    double csaMm2 = 2.5,
    bool jumperToNext = false,
    int? index = null,
    string blockId = "",
    bool jumperToNextLevel = false) : IEditCommand
{
    /// <summary>
    /// The defaults give a feed-through terminal with 2.5 mm² cross-section and no jumpers.
    /// </summary>
    private readonly Terminal _terminal = new(TerminalId.New(), number)
    {
        Kind = kind, CsaMm2 = csaMm2, JumperToNext = jumperToNext,
        BlockId = blockId, JumperToNextLevel = jumperToNextLevel,
    };

    public TerminalId TerminalId => _terminal.Id;

    public string Label => "Add terminal";

    public void Execute(DocumentContext ctx)
    {
        var strip = Require(ctx);
        // The index is clamped to the current count: with 3 terminals, null or 7 gives 3 (append),
        // and -2 gives 0.
        int insertAt = Math.Clamp(index ?? strip.TerminalsMutable.Count, 0, strip.TerminalsMutable.Count);
        strip.TerminalsMutable.Insert(insertAt, _terminal);
        ctx.Changes.Publish(new TerminalStripsChanged(stripId));
    }

    public void Undo(DocumentContext ctx)
    {
        // Removes by object, not by index, so terminals inserted or removed since execute do not
        // shift which one is removed.
        Require(ctx).TerminalsMutable.Remove(_terminal);
        ctx.Changes.Publish(new TerminalStripsChanged(stripId));
    }

    /// <summary>
    /// Linear search over the project's strips; an unknown id throws.
    /// </summary>
    private TerminalStrip Require(DocumentContext ctx) =>
        ctx.Project.TerminalStrips.FirstOrDefault(s => s.Id == stripId)
        ?? throw new InvalidOperationException($"Terminal strip {stripId} not found.");
}
