using Torlalia.Core;
using Torlalia.Core.Devices;

namespace Torlalia.Engine.Terminals;

/// <summary>
/// A block of a terminal strip: one main terminal together with its stacked extra levels.
/// </summary>
/// <param name="Position">Index of the block along the strip.</param>
/// <param name="Levels">
/// The block's terminals in level order: the first is the main level, the rest are the stacked levels the compiler folds into it
/// (<c>Level</c> runs from zero).
/// </param>
public sealed record TerminalBlock(int Position, IReadOnlyList<Terminal> Levels)
{
    /// <summary>True when the block has no stacked level: every block is a plain terminal until a page stacks one.</summary>
    public bool IsSingleLevel => Levels.Count == 1;
}

/// <summary>
/// Groups a strip's terminals into their blocks, from the block a terminal's <c>BlockId</c> names and the zero based
/// <c>Level</c> the compiler folds onto it.
/// </summary>
public static class TerminalBlocks
{
    /// <summary>Splits <paramref name="strip"/>'s terminals into its blocks, in strip order.</summary>
    public static IReadOnlyList<TerminalBlock> Of(TerminalStrip strip)
    {
        // A null strip throws here rather than yielding an empty list; a strip with no terminals
        // yields no blocks.
        ArgumentNullException.ThrowIfNull(strip);

        var blocks = new List<TerminalBlock>();
        var levels = new List<Terminal>();
        // Starting empty means the first terminal never matches a previous block, since an empty
        // id never stacks.
        var previousBlockId = "";
        foreach (var terminal in strip.Terminals)
        {
            var id = terminal.BlockId;
            // Only consecutive terminals stack: a block id that reappears after a different one
            // starts a second block, so a block with levels 1 and 2 split by another id becomes
            // two blocks.
            if (levels.Count > 0 && previousBlockId.Length > 0 && id == previousBlockId)
            {
                // A terminal that names the block its predecessor did stacks onto it.
            }
            else if (levels.Count > 0)
            {
                // An id changes, or an unnamed block ends, and a new block begins.
                blocks.Add(new TerminalBlock(blocks.Count, levels.ToArray()));
                levels.Clear();
            }

            levels.Add(terminal);
            // The id is remembered even when empty, so the next terminal compares against it and
            // cannot stack onto an unnamed one.
            previousBlockId = id;

            // An unnamed terminal is a block of its own.
            if (id.Length == 0)
            {
                // Flushed at once, so an unnamed terminal never gathers later terminals as levels.
                blocks.Add(new TerminalBlock(blocks.Count, levels.ToArray()));
                levels.Clear();
            }
        }

        // The last named block is still pending when the loop ends and would be lost without this
        // flush.
        if (levels.Count > 0)
            blocks.Add(new TerminalBlock(blocks.Count, levels.ToArray()));

        return blocks;
    }

    /// <summary>
    /// The block holding the terminal with id <paramref name="terminalId"/> and its level, counted from one; null when no block holds it.
    /// </summary>
    public static (TerminalBlock Block, int Level, int LevelCount)? Locate(
        IReadOnlyList<TerminalBlock> blocks, TerminalId terminalId)
    {
        ArgumentNullException.ThrowIfNull(blocks);

        // A linear scan over every level; the first match wins if a terminal id appears twice.
        foreach (var block in blocks)
            for (var index = 0; index < block.Levels.Count; index++)
                if (block.Levels[index].Id == terminalId)
                    return (block, index + 1, block.Levels.Count);

        return null;
    }

    /// <summary>
    /// The block beside <paramref name="block"/> and the terminal at its level <paramref name="level"/> (counted from one), or
    /// null when there is no block there: the far end of the row, or a level the block has none of.
    /// </summary>
    public static Terminal? HorizontalPartner(
        IReadOnlyList<TerminalBlock> blocks, TerminalBlock block, int level)
    {
        ArgumentNullException.ThrowIfNull(blocks);
        ArgumentNullException.ThrowIfNull(block);

        // Relies on Position equalling the block's index in blocks, as Of assigns it; a list built
        // any other way gives the wrong neighbour.
        var neighbour = block.Position + 1 < blocks.Count ? blocks[block.Position + 1] : null;
        return neighbour is null || level < 1 || level > neighbour.Levels.Count ? null : neighbour.Levels[level - 1];
    }

    /// <summary>
    /// The terminal one level up <paramref name="block"/> carries at level <paramref name="level"/> (counted from one), or null when
    /// it carries no further one.
    /// </summary>
    public static Terminal? VerticalPartner(TerminalBlock block, int level)
    {
        ArgumentNullException.ThrowIfNull(block);
        // Levels[level] is the next level up because level counts from one: level 1 of a
        // three-level block yields Levels[1], level 3 yields null.
        return level < 1 || level >= block.Levels.Count ? null : block.Levels[level];
    }
}
