using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Terminals;
using Torlalia.Export.Pdf.Schedules;
using Torlalia.Rendering;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Torlalia.Export.Pdf.Plans;

/// <summary>
/// Renders one <see cref="TerminalPlanPage"/> of one strip's terminal plan onto its own page of a shared
/// <see cref="PdfDocument"/>.
/// <para>
/// The drawing furniture is the schedules' own: the frame and the title block with the project's metadata.
/// Each row of blocks carries a caption, the rail with one box per block, the blocks' numbers, kinds and
/// cross-sections, and the wires and connections on either side of the rail.
/// </para>
/// </summary>
internal static class TerminalPlanPageWriter
{
    private const string EmptyCaption = "NO TERMINALS FITTED";
    private const string ContinuesCaption = "CONTINUES";
    private const string RunCaption = "TERMINALS";
    private const string RunCaptionSingle = "TERMINAL";

    /// <summary>The separator between connection lines that share a band.</summary>
    private const string ConnectionSeparator = ", ";

    private const double TierNumberPaddingMm = 0.4;

    /// <summary>The drawing's title, which names the strip.</summary>
    public static string Title(TerminalList list) => "TERMINAL PLAN — " + list.Tag;

    /// <summary>
    /// Writes one page into <paramref name="document"/>, sized to the sheet, and returns it. The caller
    /// numbers the sheets through <paramref name="sheetNumber"/> and <paramref name="sheetCount"/> so a
    /// strip that paginates across several pages carries its own sheet numbers.
    /// </summary>
    public static PdfPage Write(PdfDocument document, ScheduleLayout sheet, ProjectMetadata metadata,
        TerminalList list, TerminalPlanPage page, int sheetNumber, int sheetCount)
    {
        var (paperWidth, paperHeight) = sheet.Paper;
        var pdfPage = document.AddPage();
        pdfPage.Width = UnitConversion.Unit(paperWidth);
        pdfPage.Height = UnitConversion.Unit(paperHeight);

        var blocks = TerminalBlockRuns.Of(list);
        var levels = TerminalBlockRuns.LevelsOf(blocks);
        using var gfx = XGraphics.FromPdfPage(pdfPage);
        var renderer = new PdfSharpRenderer(gfx);
        var text = new ScheduleText(gfx);
        var plan = new PlanText(gfx, renderer, text);
        ScheduleFurniture.Draw(renderer, text, sheet, metadata,
            ScheduleFurniture.TitleOf(Title(list), page.Continued), TerminalWording.Location(list),
            sheetNumber, sheetCount);

        // An empty strip draws only its tag and caption; DrawRuns would index blocks[firstBlock]
        // and fail on an empty list.
        if (blocks.Count == 0)
        {
            DrawEmptyRail(plan, sheet, list);
        }
        else
        {
            DrawRuns(renderer, plan, sheet, list, blocks, levels, page);
        }

        // A notes-only page carries no blocks, so it gets no legend even on a tiered strip.
        if (page.BlockCount > 0 && TerminalPlanLegend.Needed(levels))
        {
            TerminalPlanLegend.Draw(plan, sheet, blocks,
                TerminalPlanLayout.LegendTopMm(sheet, page.BlockCount, levels));
        }

        // The notes sit at the bottom of this page's content, which on a notes-only page
        // (BlockCount 0) is the top of the plan.
        if (page.ShowNotes)
        {
            ScheduleNoteBlock.Draw(renderer, text, sheet,
                "DANGLING TERMINAL GRAPHICS — drawn and wired, bound to a terminal this strip no longer holds",
                TerminalWording.DanglingNotes(list),
                TerminalPlanLayout.ContentBottomMm(sheet, page.BlockCount, levels));
        }

        return pdfPage;
    }

    private static void DrawEmptyRail(PlanText plan, ScheduleLayout sheet, TerminalList list)
    {
        var captionBaseline = ScheduleLayout.CentredBaselineMm(
            TerminalPlanLayout.PlanTopMm(sheet), TerminalPlanLayout.RunCaptionBandMm, TerminalPlanLayout.TextCaptionMm);
        Caption(plan, sheet, $"{list.Tag}  {EmptyCaption}", TerminalPlanLayout.RailLeftMm(sheet),
            captionBaseline, TextAnchor.LeftBaseline);
    }

    private static void DrawRuns(ISchematicRenderer renderer, PlanText plan, ScheduleLayout sheet,
        TerminalList list, IReadOnlyList<TerminalBlockRun> blocks, int levels,
        TerminalPlanPage page)
    {
        var perRow = TerminalPlanLayout.BlocksPerRow(sheet);
        var rows = TerminalPlanLayout.RowsFor(sheet, page.BlockCount);
        var pageEnd = page.FirstBlockIndex + page.BlockCount;
        for (var row = 0; row < rows; row++)
        {
            // Each row takes the next perRow blocks of this page's slice, so row 2 of a page
            // starting at block 30 with 12 per row begins at block 54.
            var firstBlock = page.FirstBlockIndex + row * perRow;
            // The last row is short when the page's blocks do not fill it: 30 blocks at 12 per row
            // leave 6 for the third row.
            var count = Math.Min(perRow, pageEnd - firstBlock);
            var rowTopMm = TerminalPlanLayout.RowTopMm(sheet, row, levels);
            DrawRun(renderer, plan, sheet, list, blocks, levels, firstBlock, count, rowTopMm);
        }
    }

    private static void DrawRun(ISchematicRenderer renderer, PlanText plan, ScheduleLayout sheet,
        TerminalList list, IReadOnlyList<TerminalBlockRun> blocks, int levels,
        int firstBlock, int count, double rowTopMm)
    {
        // Sized to this row's blocks, so rows that carry different counts have rails that match theirs.
        var railRightMm = TerminalPlanLayout.RailLeftMm(sheet) + count * TerminalPlanLayout.TerminalPitchMm;
        DrawCaption(plan, sheet, list, blocks, firstBlock, count, rowTopMm, railRightMm);
        DrawRail(renderer, sheet, blocks, levels, firstBlock, count, rowTopMm, railRightMm);
        DrawEnds(renderer, plan, sheet, list, blocks, levels, firstBlock, count, rowTopMm, railRightMm);
        for (var i = 0; i < count; i++)
        {
            DrawBlock(renderer, plan, sheet, blocks[firstBlock + i], levels, i, rowTopMm);
        }

        TerminalPlanBridges.Draw(renderer, sheet, blocks, firstBlock, count, levels,
            rowTopMm, railRightMm);
    }

    private static void DrawCaption(PlanText plan, ScheduleLayout sheet, TerminalList list,
        IReadOnlyList<TerminalBlockRun> blocks, int firstBlock, int count, double rowTopMm,
        double railRightMm)
    {
        var captionBaseline = ScheduleLayout.CentredBaselineMm(
            rowTopMm, TerminalPlanLayout.RunCaptionBandMm, TerminalPlanLayout.TextCaptionMm);
        // The caption runs from the first block's first level to the last block's last level, so a
        // tiered block reports its top number.
        var first = blocks[firstBlock].Levels[0].Number;
        var last = blocks[firstBlock + count - 1];
        var lastLevel = last.Levels[^1].Number;
        // The singular wording is used only for one single-level block; one tiered block still
        // spans several numbers.
        var caption = count == 1 && last.IsSingleLevel
            ? $"{RunCaptionSingle} {first}"
            : $"{RunCaption} {first} — {lastLevel}";
        Caption(plan, sheet, $"{list.Tag}  {caption}", TerminalPlanLayout.RailLeftMm(sheet),
            captionBaseline, TextAnchor.LeftBaseline);
        // The continuation mark appears whenever blocks follow this row, whether on this page or
        // on the next.
        if (firstBlock + count < blocks.Count)
        {
            Caption(plan, sheet, ContinuesCaption, railRightMm, captionBaseline, TextAnchor.RightBaseline);
        }
    }

    private static void Caption(PlanText plan, ScheduleLayout sheet, string caption, double xMm,
        double baselineMm, TextAnchor anchor)
    {
        // Captions are cut to half the rail's width, so the start caption and the right-aligned
        // continuation mark do not overlap.
        var fitted = plan.Fit(caption, TerminalPlanLayout.TextCaptionMm, bold: true,
            TerminalPlanLayout.RailWidthMm(sheet) / 2);
        plan.Upright(fitted, new Point2D(xMm, baselineMm), TerminalPlanLayout.TextCaptionMm, anchor, true);
    }

    /// <summary>
    /// The rail's box, a divider between neighbouring blocks and, on a tiered strip, a rule between each
    /// block's levels.
    /// </summary>
    private static void DrawRail(ISchematicRenderer renderer, ScheduleLayout sheet,
        IReadOnlyList<TerminalBlockRun> blocks, int levels, int firstBlock, int count, double rowTopMm,
        double railRightMm)
    {
        var boxTopMm = rowTopMm + TerminalPlanLayout.BoxTopMm;
        var railLeftMm = TerminalPlanLayout.RailLeftMm(sheet);
        var stack = TerminalPlanLayout.StackHeightMm(levels);
        renderer.DrawRect(new Rect2D(railLeftMm, boxTopMm, railRightMm - railLeftMm, stack),
            new StrokeSpec(RenderInk.Ink, TerminalPlanLayout.RailWeightMm, LineStyle.Solid), null);
        var divider = new StrokeSpec(RenderInk.Ink, TerminalPlanLayout.DividerWeightMm, LineStyle.Solid);
        for (var i = 1; i < count; i++)
        {
            var dividerMm = TerminalPlanLayout.BlockLeftMm(sheet, i);
            renderer.DrawLine(new Point2D(dividerMm, boxTopMm), new Point2D(dividerMm, boxTopMm + stack),
                divider);
        }

        // A single-level strip has no tier rules; only the outer box and the block dividers are
        // drawn.
        if (levels <= 1)
        {
            return;
        }

        for (var i = 0; i < count; i++)
        {
            var block = blocks[firstBlock + i];
            var blockLeftMm = TerminalPlanLayout.BlockLeftMm(sheet, i);
            // Rules go only between a block's own levels, so a block with fewer levels than the
            // strip leaves its upper tiers unruled (level 1 is the lowest).
            for (var lv = 1; lv < block.Levels.Count; lv++)
            {
                var tierTopMm = rowTopMm + TerminalPlanLayout.TierTopMm(levels, lv);
                renderer.DrawLine(new Point2D(blockLeftMm, tierTopMm),
                    new Point2D(blockLeftMm + TerminalPlanLayout.TerminalPitchMm, tierTopMm), divider);
            }
        }
    }

    private static void DrawEnds(ISchematicRenderer renderer, PlanText plan, ScheduleLayout sheet,
        TerminalList list, IReadOnlyList<TerminalBlockRun> blocks, int levels,
        int firstBlock, int count, double rowTopMm, double railRightMm)
    {
        var boxTopMm = rowTopMm + TerminalPlanLayout.BoxTopMm;
        var stack = TerminalPlanLayout.StackHeightMm(levels);
        var tagBaseline = ScheduleLayout.CentredBaselineMm(boxTopMm, stack, 2.5);
        var middleMm = boxTopMm + stack / 2;
        var leftContinues = firstBlock > 0;
        var rightContinues = firstBlock + count < blocks.Count;

        // The room a continuation chevron takes from the tag beside it.
        const double TailTaggedMm = 3.2;
        // The tag gets 11 mm beside the rail, less 3.2 mm when either end continues so a chevron
        // fits; the same width is used on both sides so the two tags match.
        var tagMaxMm = 11.0 - ((leftContinues || rightContinues) ? TailTaggedMm : 0.0);
        var tag = plan.Fit(list.Tag, 2.5, bold: true, tagMaxMm);
        plan.Upright(tag, new Point2D(TerminalPlanLayout.RailLeftMm(sheet) - TerminalPlanLayout.TagPaddingMm, tagBaseline),
            2.5, TextAnchor.RightBaseline, true);
        plan.Upright(tag, new Point2D(railRightMm + TerminalPlanLayout.TagPaddingMm, tagBaseline),
            2.5, TextAnchor.LeftBaseline, true);
        if (leftContinues)
        {
            Chevron(renderer, TerminalPlanLayout.PlanLeftMm(sheet), middleMm);
        }

        if (rightContinues)
        {
            // The right chevron sits 14 mm past the rail less its own room, so it lies just beyond
            // the tag on that side.
            Chevron(renderer, railRightMm + TerminalPlanLayout.TagGutterMm - TailTaggedMm, middleMm);
        }
    }

    /// <summary>
    /// A pair of chevrons marking a continuation, drawn as lines rather than set as guillemet glyphs so the
    /// reading does not depend on the face shipping them.
    /// </summary>
    private static void Chevron(ISchematicRenderer renderer, double leftMm, double middleMm)
    {
        var stroke = new StrokeSpec(RenderInk.Ink, 0.35, LineStyle.Solid);
        const double HalfHeight = TerminalPlanLayout.ChevronHeightMm / 2;
        for (var pair = 0; pair < 2; pair++)
        {
            // The second chevron sits 1.4 mm to the right of the first, so the pair overlaps into
            // a double mark.
            var apexMm = leftMm + (pair * TerminalPlanLayout.ChevronPitchMm);
            renderer.DrawPolyline([
                new Point2D(apexMm, middleMm - HalfHeight),
                new Point2D(apexMm + TerminalPlanLayout.ChevronWidthMm, middleMm),
                new Point2D(apexMm, middleMm + HalfHeight)],
                stroke);
        }
    }

    /// <summary>
    /// One block: its terminal numbers, its kind mark, its cross-section and the wires and connections on
    /// both sides of the rail.
    /// </summary>
    private static void DrawBlock(ISchematicRenderer renderer, PlanText plan, ScheduleLayout sheet,
        TerminalBlockRun block, int levels, int indexInRun, double rowTopMm)
    {
        var blockLeftMm = TerminalPlanLayout.BlockLeftMm(sheet, indexInRun);
        var blockCentreMm = TerminalPlanLayout.BlockCentreMm(sheet, indexInRun);

        // Levels are numbered from 1 because the tier positions in the layout count from 1.
        for (var lv = 1; lv <= block.Levels.Count; lv++)
        {
            DrawNumber(plan, block.Levels[lv - 1].Number, blockLeftMm, blockCentreMm, rowTopMm, levels, lv);
        }

        TerminalKindMark.Draw(renderer, block.Level1.Kind, blockCentreMm,
            rowTopMm + TerminalPlanLayout.KindTopMm(levels));

        var csa = plan.Fit(TerminalWording.Csa(block.Level1), 1.8, bold: false,
            6.0);
        plan.Upright(csa, new Point2D(blockCentreMm,
            ScheduleLayout.CentredBaselineMm(rowTopMm + TerminalPlanLayout.CsaTopMm(levels), TerminalPlanLayout.CsaBandMm,
                1.8)),
            1.8, TextAnchor.CentreBaseline, false);

        DrawSide(plan, block, blockLeftMm, rowTopMm, levels, above: true);
        DrawSide(plan, block, blockLeftMm, rowTopMm, levels, above: false);
    }

    /// <summary>
    /// One terminal number on a block: in the box on a single-level strip, beside its tier on a tiered one.
    /// </summary>
    private static void DrawNumber(PlanText plan, string number, double blockLeftMm,
        double blockCentreMm, double rowTopMm, int levels, int level)
    {
        // A level with no number leaves its cell blank, and no empty text is measured or set.
        if (string.IsNullOrEmpty(number))
        {
            return;
        }

        if (levels <= 1)
        {
            DrawBoxNumber(plan, number, blockCentreMm, rowTopMm + TerminalPlanLayout.BoxTopMm);
        }
        else
        {
            DrawTierNumber(plan, number, blockLeftMm, rowTopMm, levels, level);
        }
    }

    private static void DrawBoxNumber(PlanText plan, string number, double blockCentreMm,
        double boxTopMm)
    {
        const double CellMm = 6.0;
        // A number up to the 6 mm cell width is set across the box; a longer one is cut to 8 mm
        // and set down the box instead.
        if (plan.LengthMm(number, TerminalPlanLayout.TextNumberMm, bold: true) <= CellMm)
        {
            plan.Upright(number,
                new Point2D(blockCentreMm, ScheduleLayout.CentredBaselineMm(boxTopMm, TerminalPlanLayout.BoxHeightMm,
                    TerminalPlanLayout.TextNumberMm)),
                TerminalPlanLayout.TextNumberMm, TextAnchor.CentreBaseline, true);
            return;
        }

        // Too wide to sit across the box, so it runs down it.
        var vertical = plan.Fit(number, TerminalPlanLayout.TextNumberMm, bold: true, 8.0);
        plan.Vertical(vertical, blockCentreMm + 1.25, boxTopMm + TerminalPlanLayout.BoxHeightMm / 2,
            VerticalRun.CentredOn, TerminalPlanLayout.TextNumberMm, true);
    }

    private static void DrawTierNumber(PlanText plan, string number, double blockLeftMm,
        double rowTopMm, int levels, int level)
    {
        var body = TerminalPlanLayout.TextTierNumberMm;
        var baselineMm = rowTopMm + TerminalPlanLayout.TierTopMm(levels, level) + TerminalPlanLayout.TierCombLaneMm;
        var cellMm = 4.4;
        var centreMm = TerminalPlanLayout.TierNumberCentreMm(blockLeftMm);
        const double LineMm = 5.8;
        // Tier numbers use a 2.0 mm body; up to 5.8 mm they are set across, and longer ones are
        // cut to the 4.4 mm cell less 0.8 mm and set down it.
        if (plan.LengthMm(number, body, bold: true) <= LineMm)
        {
            plan.Upright(number,
                new Point2D(centreMm,
                    ScheduleLayout.CentredBaselineMm(baselineMm, cellMm, body)),
                body, TextAnchor.CentreBaseline, true);
        }
        else
        {
            var vertical = plan.Fit(number, body, bold: true, cellMm - 0.8);
            plan.Vertical(vertical, centreMm + (body / 2), baselineMm + (cellMm / 2),
                VerticalRun.CentredOn, body, true);
        }
    }

    /// <summary>One side of a block: its wire numbers and, beyond them, its connections.</summary>
    private static void DrawSide(PlanText plan, TerminalBlockRun block, double leftMm,
        double rowTopMm, int levels, bool above)
    {
        var wireBandMm = above
            ? TerminalPlanLayout.InternalWireTopMm
            : TerminalPlanLayout.ExternalWireTopMm(levels);
        var connectionBandMm = above
            ? TerminalPlanLayout.InternalConnectionTopMm
            : TerminalPlanLayout.ExternalConnectionTopMm(levels);
        // A single-level block may stack several connections in one band; a tiered block gives
        // each level a single joined line.
        if (block.IsSingleLevel)
        {
            var side = block.Level1.SideOf(above ? TerminalSide.Internal : TerminalSide.External);
            Stack(plan, new[] { side.WireNumberText }, leftMm, TerminalPlanLayout.SideLinePitchMm,
                rowTopMm + wireBandMm, TerminalPlanLayout.WireBandMm, above);
            Stack(plan, SideLines(side), leftMm, TerminalPlanLayout.SideLinePitchMm,
                rowTopMm + connectionBandMm, TerminalPlanLayout.ConnectionBandMm, above);
            return;
        }

        var sides = block.Levels.Select(row => row.SideOf(above ? TerminalSide.Internal : TerminalSide.External))
            .ToList();
        const double ConnectionTextPitchMm = TerminalPlanLayout.StackedSideLanePitchMm;
        Stack(plan, [.. sides.Select(side => side.WireNumberText)], leftMm,
            ConnectionTextPitchMm, rowTopMm + wireBandMm,
            TerminalPlanLayout.WireBandMm,
            above);
        Stack(plan, [.. sides.Select(TierLine)], leftMm, ConnectionTextPitchMm,
            rowTopMm + connectionBandMm, TerminalPlanLayout.ConnectionBandMm,
            above);
    }

    /// <summary>
    /// Lines set vertically side by side across the block, each centred in its own slot; above the rail
    /// they start at the band's bottom, below it they end at the band's top.
    /// </summary>
    private static void Stack(PlanText plan, IReadOnlyList<string> lines, double leftMm,
        double pitchMm, double bandTopMm, double bandHeightMm, bool above)
    {
        if (lines.Count == 0)
        {
            return;
        }

        // Slots are centred across the 8 mm block: three lines at 2.2 mm take 6.6 mm, so the first
        // slot starts 0.7 mm in.
        var firstSlotTopMm = leftMm
            + ((TerminalPlanLayout.TerminalPitchMm - (lines.Count * pitchMm)) / 2);
        var cellMm = bandHeightMm - 2.0;
        // The 1 mm inset keeps the text clear of the rail-side edge of the band: above the rail it
        // runs up from the band's bottom, below it runs down from the band's top.
        var edgeEndMm = above
            ? bandTopMm + bandHeightMm - 1.0
            : bandTopMm + 1.0;
        for (var i = 0; i < lines.Count; i++)
        {
            var line = plan.Fit(lines[i], TerminalPlanLayout.TextSideMm, bold: false, cellMm);
            // Empty lines are skipped, but their slot stays reserved, so the remaining lines keep
            // their positions.
            if (line.Length == 0)
            {
                continue;
            }

            plan.Vertical(line,
                ScheduleLayout.CentredBaselineMm(firstSlotTopMm + (i * pitchMm), pitchMm,
                    TerminalPlanLayout.TextSideMm),
                edgeEndMm, above ? VerticalRun.StartsAt : VerticalRun.EndsAt,
                TerminalPlanLayout.TextSideMm, false);
        }
    }

    /// <summary>
    /// Every connection on a side, one per line, capped at <see cref="TerminalPlanLayout.MaxSideLines"/>:
    /// beyond the cap the remainder is joined with commas into the last line, so none is lost.
    /// </summary>
    private static IReadOnlyList<string> SideLines(TerminalSideView side)
    {
        var connections = side.Connections;
        var count = connections.Count;
        if (count == 0)
        {
            return [];
        }

        var cap = TerminalPlanLayout.MaxSideLines;
        if (count <= cap)
        {
            return [.. connections.Select(connection => connection.Text)];
        }

        var lines = new List<string>(cap);
        // The first cap-1 connections get their own lines; with a cap of 4 and 6 connections,
        // lines 4 to 6 are joined into the fourth.
        for (var i = 0; i < cap - 1; i++)
        {
            lines.Add(connections[i].Text);
        }

        lines.Add(string.Join(ConnectionSeparator,
            connections.Skip(cap - 1).Select(connection => connection.Text)));
        return lines;
    }

    /// <summary>
    /// All of one level's connections on one side are joined into a single line, since a tier has
    /// only one slot in its band.
    /// </summary>
    private static string TierLine(TerminalSideView side) =>
        string.Join(ConnectionSeparator, side.Connections.Select(connection => connection.Text));
}
