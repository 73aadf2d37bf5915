namespace Torlalia.Export.Pdf.Schedules;

/// <summary>
/// One page of a schedule: the run of the table's rows it carries, whether it carries them as a
/// continuation and whether it carries the notes. The trailing blank space is the difference
/// between <see cref="ScheduleLayout.RowsPerPage"/> and <see cref="RowCount"/>, not a fact the
/// page is handed.
/// </summary>
internal readonly record struct SchedulePage(
    int FirstRowIndex,
    int RowCount,
    bool Continued,
    bool ShowNotes);

/// <summary>
/// Divides a schedule's rows over pages. Nothing here knows what the rows are — a table that will
/// not fit one page is cut once, here, and drawn according to what it is rather than shrunk to
/// make the one page.
/// <para/>
/// The cut never falls inside a block — a row whose <see cref="ScheduleRow.StartsBlock"/> is false
/// stays with the rows above it. When a block is too long for what is left of a page it is carried
/// over whole, and when it is too long for any page it is cut at the page's capacity.
/// </summary>
internal static class SchedulePagination
{
    /// <summary>The pages of a table that is <paramref name="table"/>'s to be drawn on <paramref name="sheet"/>, in order.</summary>
    public static IReadOnlyList<SchedulePage> Paginate(ScheduleLayout sheet, ScheduleTable table)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(table);

        // Never fewer than one, so every page takes at least one row.
        var capacity = Math.Max(1, sheet.RowsPerPage);
        var pages = new List<SchedulePage>();

        var chosen = 0;
        // Each pass starts a page at the first row not yet placed. Take always returns at least
        // one row here, so the loop ends.
        while (chosen < table.Rows.Count)
        {
            var count = Take(table.Rows, chosen, capacity);
            // Every page after the first is marked as a continuation, which changes its title.
            pages.Add(new(chosen, count, Continued: pages.Count > 0, ShowNotes: false));
            chosen += count;
        }

        // An empty table still gets one page, so its headings and any notes have somewhere to go.
        if (pages.Count == 0)
            pages.Add(new(0, 0, Continued: false, ShowNotes: false));

        if (table.HasNotes)
            AddNotes(table, pages, capacity);

        return pages;
    }

    /// <summary>Puts the notes on the last page if their rows fit what is left of it, else on a page of their own.</summary>
    private static void AddNotes(ScheduleTable table, List<SchedulePage> pages, int capacity)
    {
        var equivalent = NoteRowEquivalent(table.NoteLines.Count);
        var last = pages[^1];

        // Example: 5 rows on the last page, notes 3 rows tall and capacity 10 gives 8 ≤ 10, so the
        // notes share the page.
        if (last.RowCount + equivalent <= capacity)
        {
            pages[^1] = last with { ShowNotes = true };
            return;
        }

        // The notes page starts at Rows.Count with no rows, so the writer draws no grid and sets
        // the notes under the heading.
        pages.Add(new(table.Rows.Count, 0, Continued: true, ShowNotes: true));
    }

    /// <summary>How many row lines the notes block is as tall as, rounded up to a whole row so what was budgeted is what is drawn.</summary>
    private static int NoteRowEquivalent(int lines) =>
        (int)Math.Ceiling((ScheduleLayout.NoteGapMm + ScheduleNoteBlock.HeightMm(lines)) / ScheduleLayout.RowHeightMm);

    /// <summary>
    /// How many rows start at <paramref name="from"/> and end before the page's limit. A row whose
    /// StartsBlock is false belongs to the block above it; a block that will not fit the left-over
    /// capacity moves to the next page, and one too tall for an empty page is cut at the capacity.
    /// </summary>
    private static int Take(IReadOnlyList<ScheduleRow> rows, int from, int capacity)
    {
        var taken = 0;
        var start = from;

        while (start < rows.Count)
        {
            // The block's length: its first row and those after it whose StartsBlock is false.
            var rest = 1;
            while (start + rest < rows.Count && !rows[start + rest].StartsBlock)
                rest++;

            // Example: with capacity 10 and blocks of 4, 3 and 5 rows, 7 rows are taken and the
            // 5-row block moves to the next page. A single 13-row block is cut at 10; its last 3
            // rows, which do not start a block, then count as one block on the next page.
            if (taken + rest > capacity)
                return taken > 0 ? taken : capacity;

            taken += rest;
            start += rest;
        }

        return taken;
    }
}
