/*
 * Checks the Terminal Strips window's numbering helpers against the strip generator. Terminals and
 * a multi-level block added the way the window adds them must already be in renumber order. The
 * renumber range text must span the plan's first and last new numbers. The cross-section parser
 * must refuse values that are not positive numbers. Each test builds on its own Board.
 */
using Torlalia.App.Views.Terminals;
using Torlalia.Core.Commands.Edits;
using Torlalia.Engine.Terminals;
using Torlalia.Tests.Engine;

namespace Torlalia.Tests.Views;

public sealed class TerminalStripTests
{
    /// <summary>Add Terminal, then Add Block, as the Terminal Strips window numbers them: Renumber then has nothing to change.</summary>
    [Fact]
    public void AddedTerminalAndBlock_AreAlreadyInRenumberOrder()
    {
        var board = new Board();
        var stripId = board.Run(new AddTerminalStripCommand(TerminalNumbering.SuggestStripTag(board.Project))).StripId;
        var strip = TerminalNumbering.FindStrip(board.Project, stripId)!;
        board.Run(new AddTerminalCommand(stripId, TerminalNumbering.NextNumber(strip)));

        // Takes the first level-count option, which the asserts expect to yield two tiers numbered
        // 2.1 and 2.2 after terminal 1.
        var levels = TerminalBlockFields.LevelCounts[0];
        var numbers = TerminalBlockFields.TierNumbers(TerminalNumbering.NextNumber(strip), levels);
        var blockId = TerminalBlockFields.NewBlockId();
        foreach (var number in numbers)
            board.Run(new AddTerminalCommand(stripId, number, blockId: blockId));

        Assert.Equal("X1", strip.Tag);
        Assert.Equal(["1", "2.1", "2.2"], strip.Terminals.Select(t => t.Number));
        // The third terminal is expected at level 2 of a two-level block.
        Assert.Equal((2, 2), TerminalBlockFields.LevelOf(TerminalBlocks.Of(strip), strip.Terminals[2]));
        Assert.True(new StripGenerator(board.Project).PlanRenumber(strip).IsNoOp);
    }

    [Fact]
    public void RenumberRange_IsThePlansFirstAndLastNewNumbers()
    {
        var board = new Board();
        var stripId = board.Run(new AddTerminalStripCommand("X1")).StripId;
        var blockId = TerminalBlockFields.NewBlockId();
        // Blank block ids mark single terminals, while 7.1 and 7.2 share one block. The asserted
        // 1..3 means the plan's new numbers for these four terminals start at 1 and end at 3.
        foreach (var (number, block) in new[] { ("5", ""), ("7.1", blockId), ("7.2", blockId), ("9", "") })
            board.Run(new AddTerminalCommand(stripId, number, blockId: block));

        var plan = new StripGenerator(board.Project).PlanRenumber(TerminalNumbering.FindStrip(board.Project, stripId)!);

        Assert.Equal("1..3", TerminalNumbering.RenumberRange(plan));
    }

    [Theory]
    [InlineData("0")]
    [InlineData("-2.5")]
    [InlineData("NaN")]
    [InlineData("mm")]
    public void CrossSection_NotAPositiveNumber_IsRefused(string typed) =>
        Assert.False(TerminalFields.TryParseCsa(typed, out _));
}
