using Torlalia.Engine.Terminals;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>The terminal table's columns, with a level column where the strip's terminals carry levels.</summary>
internal static class TerminalScheduleColumns
{
    /// <summary>The level column's head, placed after the terminal number.</summary>
    public const string LevelHeading = "LVL";

    /// <summary>The level column's width.</summary>
    public const double LevelWidthMm = 12;

    /// <summary>The width the jumper column gains on a levelled strip.</summary>
    public const double JumperExtraMm = 12;

    /// <summary>The "JUMPER TO" column's index in <see cref="ScheduleLayout.TerminalColumns"/>.</summary>
    private const int JumperColumn = ScheduleLayout.TerminalBridgeColumn;

    /// <summary>The connection columns that give up width on a levelled strip.</summary>
    private static readonly int[] ConnectionColumns = { 4, 6 };

    /// <summary>The columns for a strip — <see cref="ScheduleLayout.TerminalColumns"/> as they stand
    /// unless <paramref name="levelled"/>, then with the level column added and the jumper column widened.</summary>
    public static IReadOnlyList<ScheduleColumn> For(bool levelled)
    {
        // Single-level strips get the shared list itself, untouched.
        if (!levelled) return ScheduleLayout.TerminalColumns;

        var terminal = ScheduleLayout.TerminalColumns;

        // The level column and the wider jumper column are paid for by the connection columns,
        // shared evenly between them, so the table keeps its total width.
        var connectionDonation = (LevelWidthMm + JumperExtraMm) / ConnectionColumns.Length;
        var columns = new List<ScheduleColumn>(terminal.Count + 1);
        for (var index = 0; index < terminal.Count; index++)
        {
            var column = terminal[index];
            // JumperColumn and ConnectionColumns index the unmodified list. In the result, every
            // column after the first sits one place further on.
            if (index == JumperColumn) column = column with { WidthMm = column.WidthMm + JumperExtraMm };
            else if (ConnectionColumns.Contains(index)) column = column with { WidthMm = column.WidthMm - connectionDonation };

            columns.Add(column);
            // The level column goes straight after the terminal number, at index 1 of the result.
            if (index == 0) columns.Add(new(LevelHeading, LevelWidthMm));
        }

        return columns;
    }

    /// <summary>The jumper column's index on a single-level strip; <c>null</c> on a levelled one.</summary>
    public static int? BridgeColumn(bool levelled) => levelled ? null : JumperColumn;
}
