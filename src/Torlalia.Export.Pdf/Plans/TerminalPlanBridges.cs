using Torlalia.Core.Geometry;
using Torlalia.Engine.Terminals;
using Torlalia.Export.Pdf.Schedules;
using Torlalia.Rendering;

namespace Torlalia.Export.Pdf.Plans;

/// <summary>The "JUMPER TO" combs and the links between levels, drawn on a terminal plan.</summary>
internal static class TerminalPlanBridges
{
    /// <summary>Draws the combs of <paramref name="count"/> blocks starting at
    /// <paramref name="firstBlock"/> of <paramref name="blocks"/>, along a page's strip span and row band.
    /// <paramref name="railRightMm"/> is the rail's right edge, where a comb leaving the strip's
    /// last block ends.</summary>
    public static void Draw(
        ISchematicRenderer renderer,
        ScheduleLayout sheet,
        IReadOnlyList<TerminalBlockRun> blocks,
        int firstBlock,
        int count,
        int levels,
        double rowTopMm,
        double railRightMm)
    {
        // A page with no blocks draws nothing, not even an incoming comb.
        if (count == 0) return;

        if (levels <= 1)
        {
            SingleLevelCombs(renderer, sheet, blocks, firstBlock, count, rowTopMm, railRightMm);
            return;
        }

        // One comb ladder per level, then the links between levels.
        for (var level = 1; level <= levels; level++) LevelCombs(renderer, sheet, blocks, firstBlock, count, levels, level, rowTopMm, railRightMm);
        LevelLinks(renderer, sheet, blocks, firstBlock, count, levels, rowTopMm);
    }

    /// <summary>The single-level comb: one bar above the row, ticked down to each combed block's box.</summary>
    private static void SingleLevelCombs(
        ISchematicRenderer renderer,
        ScheduleLayout sheet,
        IReadOnlyList<TerminalBlockRun> blocks,
        int firstBlock,
        int count,
        double rowTopMm,
        double railRightMm)
    {
        var stroke = Stroke();
        var barY = rowTopMm + TerminalPlanLayout.BridgeTopMm + 1.5;
        var boxTop = rowTopMm + TerminalPlanLayout.BoxTopMm;

        void Tick(double xMm)
        {
            renderer.DrawLine(new Point2D(xMm, barY), new Point2D(xMm, boxTop), stroke);
        }

        // The comb in from the previous row's last block, when that one combs onward.
        if (firstBlock > 0 && blocks[firstBlock - 1].Level1.JumperToNext)
        {
            var centre = TerminalPlanLayout.BlockCentreMm(sheet, 0);
            renderer.DrawLine(new Point2D(TerminalPlanLayout.RailLeftMm(sheet), barY), new Point2D(centre, barY), stroke);
            Tick(centre);
        }

        for (var index = 0; index < count; index++)
        {
            var block = blocks[firstBlock + index];
            if (!block.Level1.JumperToNext) continue;
            // The strip's last block has no partner, so its flag draws nothing.
            if (firstBlock + index + 1 >= blocks.Count) continue;     // No block follows the last one.

            var leftCentre = TerminalPlanLayout.BlockCentreMm(sheet, index);
            var lastInRow = index + 1 >= count;
            // A comb on the page's last block runs to the rail's right edge. It gets no tick
            // there, because its partner lies on the next page.
            var rightCentre = lastInRow ? railRightMm : TerminalPlanLayout.BlockCentreMm(sheet, index + 1);
            renderer.DrawLine(new Point2D(leftCentre, barY), new Point2D(rightCentre, barY), stroke);
            Tick(leftCentre);
            if (!lastInRow) Tick(rightCentre);
        }
    }

    /// <summary>One level's comb ladder across the strip span.</summary>
    private static void LevelCombs(
        ISchematicRenderer renderer,
        ScheduleLayout sheet,
        IReadOnlyList<TerminalBlockRun> blocks,
        int firstBlock,
        int count,
        int levels,
        int level,
        double rowTopMm,
        double railRightMm)
    {
        var stroke = Stroke();

        // The bar 0.8 mm into its tier, the teeth spanning 0.2 mm to 1.4 mm of it.
        var tierTop = rowTopMm + TerminalPlanLayout.TierTopMm(levels, level);
        var barY = tierTop + 0.8;
        var toothTop = tierTop + TerminalPlanLayout.TierCombToothInsetMm;
        // The tier is taken as 1.6 mm tall, so the teeth stop 0.2 mm short of its bottom.
        var toothBottom = tierTop + TerminalPlanLayout.TierCombLaneMm - TerminalPlanLayout.TierCombToothInsetMm;

        void Tooth(double xMm)
        {
            renderer.DrawLine(new Point2D(xMm, toothTop), new Point2D(xMm, toothBottom), stroke);
        }

        bool Combed(int block)
        {
            // Out-of-range indices are not combed. This lets the check for the previous page take
            // firstBlock − 1 even when it is −1.
            if (block < 0 || block >= blocks.Count) return false;

            var run = blocks[block];
            return run.At(level) is { JumperToNext: true } && block + 1 < blocks.Count
                && blocks[block + 1].At(level) is not null;
        }

        // This is the same carry-over as on a single-level strip, but for this level alone.
        if (Combed(firstBlock - 1))
        {
            var centre = TerminalPlanLayout.BlockCentreMm(sheet, 0);
            renderer.DrawLine(new Point2D(TerminalPlanLayout.RailLeftMm(sheet), barY), new Point2D(centre, barY), stroke);
            Tooth(centre);
        }

        for (var index = 0; index < count; index++)
        {
            if (!Combed(firstBlock + index)) continue;

            var leftCentre = TerminalPlanLayout.BlockCentreMm(sheet, index);
            var lastInRow = index + 1 >= count;
            var rightCentre = lastInRow ? railRightMm : TerminalPlanLayout.BlockCentreMm(sheet, index + 1);
            renderer.DrawLine(new Point2D(leftCentre, barY), new Point2D(rightCentre, barY), stroke);
            Tooth(leftCentre);
            if (!lastInRow) Tooth(rightCentre);
        }
    }

    /// <summary>The links between a block's levels — a vertical line on the block's link column
    /// from one tier's number to the next, with a short stub at each end.</summary>
    private static void LevelLinks(
        ISchematicRenderer renderer,
        ScheduleLayout sheet,
        IReadOnlyList<TerminalBlockRun> blocks,
        int firstBlock,
        int count,
        int levels,
        double rowTopMm)
    {
        var stroke = Stroke();
        const double stubMm = TerminalPlanLayout.LevelLinkTickMm;

        for (var index = 0; index < count; index++)
        {
            var run = blocks[firstBlock + index];
            // Links sit on each block's own link column, placed from the block's left edge.
            var centre = TerminalPlanLayout.LevelLinkCentreMm(TerminalPlanLayout.BlockLeftMm(sheet, index));

            // Each pass joins tier level to tier level + 1, both 1-based, so a single-tier block
            // draws no link.
            for (var level = 1; level < run.Levels.Count; level++)
            {
                // The link flag is read from the lower tier of each pair.
                if (!run.Levels[level - 1].JumperToNextLevel) continue;

                // Both ends use the full strip's level count, so tiers line up across blocks of
                // different depth.
                var lower = rowTopMm + TerminalPlanLayout.TierNumberMiddleMm(levels, level);
                var higher = rowTopMm + TerminalPlanLayout.TierNumberMiddleMm(levels, level + 1);

                renderer.DrawLine(new Point2D(centre, lower), new Point2D(centre, higher), stroke);
                renderer.DrawLine(new Point2D(centre, lower), new Point2D(centre + stubMm, lower), stroke);
                renderer.DrawLine(new Point2D(centre, higher), new Point2D(centre + stubMm, higher), stroke);
            }
        }
    }

    private static StrokeSpec Stroke() => new(RenderInk.Ink, TerminalPlanLayout.BridgeWeightMm);
}
