using Torlalia.Core.Geometry;
using Torlalia.Engine.Terminals;
using Torlalia.Export.Pdf.Schedules;

namespace Torlalia.Export.Pdf.Plans;

/// <summary>
/// Decides how a strip's terminal-block dealing spreads over pages of one sheet size.
/// </summary>
/// <remarks>
/// The dangling-terminal notes go below the last page's plan when they fit there, and on a page of their
/// own when they do not.
/// </remarks>
internal static class TerminalPlanPagination
{
    public static IReadOnlyList<TerminalPlanPage> Paginate(ScheduleLayout sheet, TerminalList list)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(list);
        var blocks = TerminalBlockRuns.Of(list);
        var levels = TerminalBlockRuns.LevelsOf(blocks);
        var blocksPerPage = TerminalPlanLayout.BlocksPerPage(sheet, levels);
        var pages = new List<TerminalPlanPage>();
        var first = 0;
        // Blocks are dealt in order in full pages; only the last page may be short, so 50 blocks
        // at 20 per page become 20, 20 and 10.
        while (first < blocks.Count)
        {
            var count = Math.Min(blocksPerPage, blocks.Count - first);
            // Every page after the first is marked as continued.
            pages.Add(new TerminalPlanPage(first, count, pages.Count > 0, ShowNotes: false));
            first += count;
        }

        if (pages.Count == 0)
        {
            // An empty strip still gets one page.
            pages.Add(new TerminalPlanPage(0, 0, false, false));
        }

        if (list.Dangling.Count > 0)
        {
            AddNotes(sheet, list, blocks.Count, levels, pages);
        }

        return pages;
    }

    private static void AddNotes(ScheduleLayout sheet, TerminalList list, int blocks, int levels,
        List<TerminalPlanPage> pages)
    {
        var lastIndex = pages.Count - 1;
        var last = pages[lastIndex];
        // The free room is measured below the last page's content, so a short last page can still
        // take the notes.
        var roomMm = TerminalPlanLayout.PlanBottomLimitMm(sheet)
            - TerminalPlanLayout.ContentBottomMm(sheet, last.BlockCount, levels);
        var heightMm = ScheduleNoteBlock.HeightMm(list.Dangling.Count);

        // The notes need their 4 mm gap plus their own height; anything more moves them to a new
        // page.
        if (ScheduleLayout.NoteGapMm + heightMm <= roomMm)
        {
            pages[lastIndex] = last with { ShowNotes = true };
        }
        else
        {
            // No room below the last page's plan, so the notes get a page of their own.
            pages.Add(new TerminalPlanPage(blocks, 0, true, ShowNotes: true));
        }
    }
}
