using Torlalia.Engine.Terminals;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>One terminal block as a printed level run — its levels shallowest first, each tier
/// one listed row.</summary>
internal sealed record TerminalBlockRun(int FirstRowIndex, IReadOnlyList<TerminalListRow> Levels)
{
    public bool IsSingleLevel => Levels.Count == 1;

    public TerminalListRow Level1 => Levels[0];

    /// <summary>
    /// Levels are 1-based. Anything out of range gives null rather than throwing, and the comb and
    /// link lookups rely on that for the edges.
    /// </summary>
    public TerminalListRow? At(int level) => level >= 1 && level <= Levels.Count ? Levels[level - 1] : null;
}

/// <summary>Strip order cut into block runs — consecutive rows sharing a block id form one run.</summary>
internal static class TerminalBlockRuns
{
    /// <remarks>A terminal with no block identity runs on its own.</remarks>
    public static IReadOnlyList<TerminalBlockRun> Of(TerminalList list)
    {
        ArgumentNullException.ThrowIfNull(list);

        var blocks = new List<TerminalBlockRun>(list.Rows.Count);
        var run = new List<TerminalListRow>();
        // An empty block id means the row has no block.
        var runBlock = string.Empty;
        var runStart = 0;

        void Close()
        {
            if (run.Count == 0) return;

            // The run is copied because the same list is cleared and reused for the next run.
            blocks.Add(new(runStart, run.ToArray()));   // An exact-size copy.
            run.Clear();
        }

        for (var index = 0; index < list.Rows.Count; index++)
        {
            var row = list.Rows[index];
            var block = row.BlockId;
            // A new run starts on the first row, after a blockless row, and wherever the block id
            // changes.
            if (run.Count == 0 || runBlock.Length == 0 || block != runBlock)
            {
                Close();
                runStart = index;
            }

            run.Add(row);
            runBlock = block;
            // A blockless row is closed at once, so the next row can never join it.
            if (block.Length == 0) Close();
        }

        Close();
        return blocks;
    }

    /// <summary>The widest tier count any block wears — at least one.</summary>
    public static int LevelsOf(IReadOnlyList<TerminalBlockRun> blocks)
    {
        ArgumentNullException.ThrowIfNull(blocks);

        var levels = 1;
        // An empty list still gives one level.
        foreach (var block in blocks) levels = Math.Max(levels, block.Levels.Count);
        return levels;
    }

    /// <summary>The tier a comb on <paramref name="row"/> reaches — the next block's tier of the
    /// same level, or <c>null</c> where there is none.</summary>
    public static TerminalListRow? CombPartner(IReadOnlyList<TerminalBlockRun> blocks, int row)
    {
        ArgumentNullException.ThrowIfNull(blocks);

        for (var block = 0; block < blocks.Count; block++)
        {
            var levels = blocks[block].Levels;
            for (var level = 0; level < levels.Count; level++)
            {
                // A block's levels sit on consecutive rows, so level n of a block is row
                // FirstRowIndex + n.
                if (blocks[block].FirstRowIndex + level != row) continue;
                // The 0-based level becomes 1-based for At. If the next block has fewer tiers, the
                // result is null.
                return block + 1 < blocks.Count ? blocks[block + 1].At(level + 1) : null;
            }
        }

        return null;
    }

    /// <summary>The tier a level link on <paramref name="row"/> reaches — the next level in the
    /// same block; <c>null</c> for a block's last level.</summary>
    public static TerminalListRow? LinkPartner(IReadOnlyList<TerminalBlockRun> blocks, int row)
    {
        ArgumentNullException.ThrowIfNull(blocks);

        foreach (var block in blocks)
        {
            var level = row - block.FirstRowIndex;
            if (level < 0 || level >= block.Levels.Count) continue;
            // level + 2 is the next tier, 1-based. A block's top tier gives null through At.
            return block.At(level + 2);
        }

        return null;
    }
}
