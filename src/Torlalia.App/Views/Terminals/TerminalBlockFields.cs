using System.Globalization;
using Torlalia.Core.Devices;
using Torlalia.Engine.Terminals;

namespace Torlalia.App.Views.Terminals;

/// <summary>
/// How the terminal editors speak of multi-level blocks (<see cref="TerminalBlocks"/>): which level a
/// row is, whether it has a level above to bridge to, and the tier numbers a new block takes.
/// </summary>
public static class TerminalBlockFields
{
    /// <summary>The level counts Add Block offers, the default first.</summary>
    public static IReadOnlyList<int> LevelCounts { get; } = [2, 3];

    /// <summary>The row's level in its block, counted from one, and how many levels the block has; (1, 1) for a row in no block.</summary>
    public static (int Level, int LevelCount) LevelOf(IReadOnlyList<TerminalBlock> blocks, Terminal terminal)
    {
        ArgumentNullException.ThrowIfNull(terminal);
        return TerminalBlocks.Locate(blocks, terminal.Id) is { } located
            ? (located.Level, located.LevelCount)
            : (1, 1);
    }

    /// <summary>The properties panel's line for a row up a multi-level block.</summary>
    public static string LevelNote(int level, int levelCount) =>
        $"Level {level} of {levelCount} in its block — one rail position, {levelCount} tiers.";

    /// <summary>The rail table's level cell: <c>2/3</c> up a multi-level block, an em dash for a single-level row.</summary>
    public static string LevelText(int level, int levelCount) => levelCount <= 1
        ? NoTerminalConnections.None
        : level.ToString(CultureInfo.InvariantCulture) + "/" + levelCount.ToString(CultureInfo.InvariantCulture);

    /// <summary>Whether the row's block has a level above this one — the bridge's other end.</summary>
    public static bool HasLevelAbove(IReadOnlyList<TerminalBlock> blocks, Terminal terminal)
    {
        ArgumentNullException.ThrowIfNull(terminal);
        return TerminalBlocks.Locate(blocks, terminal.Id) is { } located
            && TerminalBlocks.VerticalPartner(located.Block, located.Level) is not null;
    }

    /// <summary>"2 levels" — the block-levels picker's entry.</summary>
    public static string LevelCountLabel(int levels) => levels.ToString(CultureInfo.InvariantCulture) + " levels";

    /// <summary>
    /// The numbers of a new block's tiers, as Renumber gives a multi-level block: from "4", two levels
    /// read "4.1" and "4.2".
    /// </summary>
    public static IReadOnlyList<string> TierNumbers(string firstNumber, int levels)
    {
        ArgumentNullException.ThrowIfNull(firstNumber);
        var numbers = new List<string>(levels);
        for (var level = 1; level <= levels; level++)
            numbers.Add(firstNumber + "." + level.ToString(CultureInfo.InvariantCulture));
        return numbers;
    }

    /// <summary>A block id no other block carries — what ties a new block's tiers together.</summary>
    public static string NewBlockId() => "block-" + Guid.NewGuid().ToString("N");
}
