using Torlalia.Engine.Terminals;
using Torlalia.Export.Pdf.Schedules;

namespace Torlalia.Export.Csv;

/// <summary>
/// The terminal schedule as CSV: one row per terminal of every strip, in strip order, with the
/// columns of the PDF terminal schedule (<see cref="TerminalScheduleColumns"/>) after the strip's tag.
/// </summary>
public static class TerminalScheduleCsvWriter
{
    /// <summary>The strip column's heading, ahead of the PDF schedule's columns.</summary>
    public const string StripHeading = "STRIP";

    /// <summary>Writes every list's rows to <paramref name="path"/>, overwriting it.</summary>
    public static void WriteFile(string path, IReadOnlyList<TerminalList> lists)
    {
        ArgumentNullException.ThrowIfNull(lists);
        // The levelled column set is used for every strip, so one heading line fits all rows; a
        // single-level terminal leaves the LVL field empty.
        var headings = new List<string> { StripHeading };
        headings.AddRange(TerminalScheduleColumns.For(levelled: true).Select(column => column.Heading));
        CsvFile.Write(path, headings, lists.SelectMany(Rows));
    }

    private static IEnumerable<IReadOnlyList<string>> Rows(TerminalList list)
    {
        var blocks = TerminalBlockRuns.Of(list);
        for (var index = 0; index < list.Rows.Count; index++)
        {
            var row = list.Rows[index];
            // The jumper field names the partners as the levelled PDF schedule does, e.g. "→12 ↑13".
            var jumpers = TerminalWording.Jumpers(
                row.JumperToNext ? TerminalBlockRuns.CombPartner(blocks, index) : null,
                row.JumperToNextLevel ? TerminalBlockRuns.LinkPartner(blocks, index) : null);
            yield return
            [
                list.Tag,
                row.Number,
                row.LevelCount > 1 ? TerminalWording.Level(row) : string.Empty,
                row.Kind.ToString(),
                TerminalWording.Csa(row),
                jumpers,
                row.Internal.Text,
                row.Internal.WireNumberText,
                row.External.Text,
                row.External.WireNumberText,
                row.Location,
            ];
        }
    }
}
