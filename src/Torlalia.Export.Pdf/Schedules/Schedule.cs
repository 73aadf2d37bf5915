namespace Torlalia.Export.Pdf.Schedules;

/// <summary>
/// One column: its heading and its width in millimetres.
/// </summary>
internal readonly record struct ScheduleColumn(string Heading, double WidthMm);

/// <summary>
/// One cell. Text a column cannot carry is voided by the layout, as the circuit labels are.
/// </summary>
internal readonly record struct ScheduleCell(string Text, bool Bold = false);

/// <summary>
/// One row: the cells in column order, and the row's place among the rows around it.
/// <para/>
/// By default every row starts a block. <paramref name="StartsBlock"/> is false for every row after
/// the first of a block, so the pagination keeps a block together where it can.
/// <paramref name="BridgeToNext"/> asks for a line joining this row to the one below it.
/// </summary>
internal sealed record ScheduleRow(IReadOnlyList<ScheduleCell> Cells,
    bool StartsBlock = true, bool BridgeToNext = false);

/// <summary>
/// A schedule, exactly as it is to be drawn: the title over its columns, the rows that carry its
/// content, and the block of setting out notes under the grid.
/// </summary>
internal sealed record ScheduleTable(
    string Title,
    string? Subtitle,
    IReadOnlyList<ScheduleColumn> Columns,
    IReadOnlyList<ScheduleRow> Rows,
    string? NoteHeading = null,
    IReadOnlyList<string>? Notes = null,
    int? BridgeColumn = null)
{
    /// <summary>The setting out notes' lines; none when there are none.</summary>
    public IReadOnlyList<string> NoteLines => Notes ?? [];

    /// <summary>Whether the schedule carries a notes block to set down after its grid.</summary>
    public bool HasNotes => NoteHeading is not null && NoteLines.Count > 0;
}
