/*
 * Appends the schedule appendix to a PDF. Terminal schedules and the optional device schedule
 * become tables, while terminal plans stay as lists. All of them are paginated for the project's
 * paper before anything is drawn, so the total is known and each sheet prints "Sheet n of N"
 * counted over appendix pages only. Sections are written tables first, then plans, and each gets a
 * contents entry.
 */
using Torlalia.Core.Documents;
using Torlalia.Export.Pdf.Plans;
using PdfSharp.Pdf;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>
/// Writes the schedule appendix (spec 0.08.11): <c>Sheet n of N</c> counts the
/// appended pages only, so drawings keep their own count.
/// </summary>
internal static class ScheduleAppendixWriter
{
    public static void Append(PdfDocument document, Project project, ScheduleAppendix appendix)
    {
        var paper = ScheduleLayout.ForProject(project);
        var tables = Tables(appendix);
        var plans = appendix.Plans;

        var tablePages = tables.Select(table => SchedulePagination.Paginate(paper, table)).ToList();
        var planPages = plans.Select(list => TerminalPlanPagination.Paginate(paper, list)).ToList();
        var total = tablePages.Sum(pages => pages.Count) + planPages.Sum(pages => pages.Count);

        // With nothing to print, no pages and no outline entries are added.
        if (total == 0)
        {
            return;
        }

        // A shared counter is advanced once per written page, so numbering runs on across
        // sections; for example, a 2-page table followed by a 1-page plan gives sheets 1, 2 and 3
        // of 3.
        var sheet = 0;
        for (var table = 0; table < tables.Count; table++)
        {
            // The lambda captures the loop index. That is sound here because Section calls the
            // lambda synchronously, before the loop advances.
            Section(document, tables[table].Title, tablePages[table].Count, page =>
                SchedulePageWriter.Write(document, paper, project.Metadata,
                    tables[table], tablePages[table][page], ++sheet, total));
        }

        for (var section = 0; section < plans.Count; section++)
        {
            var list = plans[section];
            Section(document, TerminalPlanPageWriter.Title(list), planPages[section].Count, page =>
                TerminalPlanPageWriter.Write(document, paper, project.Metadata,
                    list, planPages[section][page], ++sheet, total));
        }
    }

    static void Section(PdfDocument document, string title, int pages, Func<int, PdfPage> write)
    {
        PdfPage? first = null;
        for (var page = 0; page < pages; page++)
        {
            var written = write(page);
            first ??= written;
        }

        // A section with zero pages gets no contents entry.
        if (first != null)
        {
            document.Outlines.Add(title, first, true);
        }
    }

    static IReadOnlyList<ScheduleTable> Tables(ScheduleAppendix appendix)
    {
        var tables = new List<ScheduleTable>(appendix.TerminalSchedules.Count + 1);
        foreach (var list in appendix.TerminalSchedules)
        {
            tables.Add(TerminalScheduleTable.Build(list));
        }

        if (appendix.DeviceSchedule is { } deviceSchedule)
        {
            tables.Add(DeviceScheduleTable.Build(deviceSchedule));
        }

        return tables;
    }
}
