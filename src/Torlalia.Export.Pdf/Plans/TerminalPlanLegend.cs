using System;
using System.Collections.Generic;
using System.Linq;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Export.Pdf.Schedules;

namespace Torlalia.Export.Pdf.Plans;

/// <summary>
/// The terminal-strip plan's legend: one line that explains the marks drawn for multi-level blocks.
/// </summary>
internal static class TerminalPlanLegend
{
    /// <summary>
    /// The heading is drawn bold and measured bold, so the gap after it stays HeadingGapMm at any
    /// heading length.
    /// </summary>
    private const string Heading = "LEGEND";
    private const double HeadingGapMm = 2;
    /// <summary>
    /// The separator's spaces are part of the line's length, so they count when the line is fitted
    /// to the width.
    /// </summary>
    private const string Separator = "  ·  ";

    private const string StackedEntry = "MULTI-LEVEL BLOCK — TIERS STACKED, LEVEL 1 LOWEST";
    private const string LanesEntry = "SIDE TEXTS READ LEVEL 1 TO N, LEFT TO RIGHT";
    private const string CombEntry = "COMB BRIDGE — BAR ALONG A LEVEL";
    private const string LinkEntry = "LEVEL LINK — BAR UP A BLOCK";
    private const string KindEntry = "KIND MARK AND mm² ARE LEVEL 1'S";

    /// <summary>Whether a strip has multi-level blocks that the
    /// legend must explain.</summary>
    public static bool Needed(int levels) => levels > 1;

    /// <summary>The legend's words, with the comb and link entries only where the blocks use them.</summary>
    public static string Line(IReadOnlyList<TerminalBlockRun> blocks)
    {
        // This check comes before the Any calls so a null list fails with an argument error, not
        // inside the query.
        ArgumentNullException.ThrowIfNull(blocks);
        var entries = new List<string> { StackedEntry, LanesEntry };
        // The comb entry appears only when some level of some block jumps to the next block, so an
        // unused mark is never explained.
        if (blocks.Any(block => block.Levels.Any(row => row.JumperToNext))) entries.Add(CombEntry);
        if (blocks.Any(block => block.Levels.Any(row => row.JumperToNextLevel))) entries.Add(LinkEntry);
        // The kind entry stays last, so the line always ends on what the kind mark and size refer
        // to.
        entries.Add(KindEntry);
        return string.Join(Separator, entries);
    }

    /// <summary>
    /// Draws the legend with its baseline centred in the legend band that starts at <paramref name="topMm" />.
    /// </summary>
    public static void Draw(
        PlanText plan,
        ScheduleLayout sheet,
        IReadOnlyList<TerminalBlockRun> blocks,
        double topMm)
    {
        // Draw does not check blocks itself; Line does, before anything past the heading is drawn.
        ArgumentNullException.ThrowIfNull(plan);

        const double size = TerminalPlanLayout.TextSideMm;
        // The baseline centres a TextSideMm line inside the 5 mm band, not inside the 9 mm
        // LegendSpaceMm a page reserves.
        var baseline = ScheduleLayout.CentredBaselineMm(topMm, TerminalPlanLayout.LegendBandMm, size);
        var left = TerminalPlanLayout.PlanLeftMm(sheet);
        plan.Upright(Heading, new Point2D(left, baseline), size, TextAnchor.LeftBaseline, bold: true);

        // The entries start after the bold heading's width plus the gap, so they never overlap it.
        var entriesLeft = plan.LengthMm(Heading, size, true) + HeadingGapMm;
        // The entries are fitted to the plan width minus the heading, so a long line is shortened,
        // not run past the right edge.
        var fitted = plan.Fit(Line(blocks), size, false, maxLengthMm: TerminalPlanLayout.PlanWidthMm(sheet) - entriesLeft);
        plan.Upright(fitted, new Point2D(left + entriesLeft, baseline), size, TextAnchor.LeftBaseline, bold: false);
    }
}
