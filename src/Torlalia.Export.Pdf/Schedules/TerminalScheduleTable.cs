using Torlalia.Engine.Terminals;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>One terminal strip as a drawing schedule table.</summary>
internal static class TerminalScheduleTable
{
    /// <remarks>
    /// Level-bearing strips wear the <c>LVL</c> column and name each row's comb and link partners
    /// in the jumper column; single-level strips keep the ruling they always had, as
    /// <see cref="TerminalScheduleColumns"/> documents.
    /// </remarks>
    public static ScheduleTable Build(TerminalList list)
    {
        ArgumentNullException.ThrowIfNull(list);

        // A dangling terminal is no row — it is drawn, wired, and bound to a terminal this strip no
        // longer holds — so it is listed apart, for the owner to see and re-bind from.
        var blocks = TerminalBlockRuns.Of(list);
        // A strip is levelled as soon as any one block has more than one tier.
        var leveled = TerminalBlockRuns.LevelsOf(blocks) > 1;

        var rows = new List<ScheduleRow>(list.Rows.Count);
        for (var index = 0; index < list.Rows.Count; index++)
        {
            var row = list.Rows[index];

            // On a levelled strip the jumper column names partners instead, so the row's own
            // jumper ruling is for single-level strips alone.
            var jumper = !leveled && row.JumperToNext && index + 1 < list.Rows.Count;

            // One more than the base columns, leaving room for the level cell on a levelled strip.
            var cells = new List<ScheduleCell>(ScheduleLayout.TerminalColumns.Count + 1)
            {
                new(row.Number, Bold: true),
            };
            // The cell order must match TerminalScheduleColumns.For, where the level column comes
            // second.
            if (leveled) cells.Add(new(TerminalWording.Level(row), Bold: false));

            cells.Add(new(row.Kind.ToString(), Bold: false));
            cells.Add(new(TerminalWording.Csa(row), Bold: false));
            // On a single-level strip this cell stays empty and the row's jumper flag draws the
            // ruling instead.
            cells.Add(new(leveled ? Jumpers(blocks, row, index) : string.Empty, Bold: false));
            cells.Add(new(ScheduleText.OrEmpty(row.Internal.Text), Bold: false));
            cells.Add(new(ScheduleText.OrEmpty(row.Internal.WireNumberText), Bold: false));
            cells.Add(new(ScheduleText.OrEmpty(row.External.Text), Bold: false));
            cells.Add(new(ScheduleText.OrEmpty(row.External.WireNumberText), Bold: false));
            cells.Add(new(ScheduleText.OrEmpty(row.Location), Bold: false));
            rows.Add(new(cells, true, jumper));
        }

        return new(
            Title(list),
            TerminalWording.Location(list),
            TerminalScheduleColumns.For(leveled),
            rows,
            list.Dangling.Count > 0 ? TerminalWording.DanglingHeading : null,
            TerminalWording.DanglingNotes(list),
            BridgeColumn: TerminalScheduleColumns.BridgeColumn(leveled));
    }

    /// <summary>The jumper column's wording on a levelled strip — the row's comb partner where it
    /// combs, and its link partner where it links to the next level.</summary>
    private static string Jumpers(IReadOnlyList<TerminalBlockRun> blocks, TerminalListRow row, int index)
        => TerminalWording.Jumpers(
            row.JumperToNext ? TerminalBlockRuns.CombPartner(blocks, index) : null,
            row.JumperToNextLevel ? TerminalBlockRuns.LinkPartner(blocks, index) : null);

    private static string Title(TerminalList list) => $"TERMINAL SCHEDULE — {list.Tag}";
}

/// <summary>The terminal table's wording: the CSA, the level, the jumper marks, the location line
/// and the dangling notes. The level column's own head is
/// <see cref="TerminalScheduleColumns.LevelHeading"/>.</summary>
internal static class TerminalWording
{
    /// <summary>
    /// Up to three decimals with trailing zeros dropped, so 2.5 prints as "2.5" and 0.75 as "0.75".
    /// </summary>
    private const string CsaFormat = "0.###";

    /// <summary>A dangling graphic's position, to one decimal.</summary>
    private const string PositionFormat = "0.#";

    public const string DanglingHeading = "DANGLING TERMINAL GRAPHICS — drawn and wired, bound to a terminal this strip no longer holds";
    public const string CombMark = "→";   // The next block's terminal on the same level.
    public const string LinkMark = "↑";   // The next level's terminal in the same block.
    /// <summary>
    /// The partners are space-separated, for example "→12 ↑13".
    /// </summary>
    private const string JumperSeparator = " ";

    /// <remarks>Invariant — schedules stay identical on every machine.</remarks>
    public static string Csa(TerminalListRow row) => row.CsaMm2.ToString(CsaFormat, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>A terminal's level, as the column shows it — <c>2/3</c> up a multi-level block,
    /// an em dash for single-level rows. Invariant, as every digit here is.</summary>
    public static string Level(TerminalListRow row)
    {
        ArgumentNullException.ThrowIfNull(row);

        // A level count of zero is also shown as an em dash.
        return row.LevelCount <= 1
            ? ScheduleText.EmDash
            : row.Level.ToString(System.Globalization.CultureInfo.InvariantCulture)
              + "/" + row.LevelCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>The "JUMPER TO" cell's wording — the comb partner, then the link partner, each
    /// behind its mark; empty where neither reaches.</summary>
    public static string Jumpers(TerminalListRow? comb, TerminalListRow? link)
    {
        var marks = new List<string>(2);
        if (comb is not null) marks.Add(CombMark + comb.Number);
        if (link is not null) marks.Add(LinkMark + link.Number);
        // With neither partner, the result is an empty string and not a dash.
        return string.Join(JumperSeparator, marks);
    }

    /// <summary>The strip's location line — <c>null</c> where the strip has no location.</summary>
    public static string? Location(TerminalList list)
        => string.IsNullOrWhiteSpace(list.Location) ? null : $"LOCATION  {list.Location}";

    /// <summary>One line per dangling graphic: its sheet, location and position.</summary>
    public static IReadOnlyList<string> DanglingNotes(TerminalList list) => list.Dangling
        .Select(dangling => $"Sheet {dangling.PageNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)}"
                        + $" at {ScheduleText.OrEmpty(dangling.Location)}"
                        + $" ({dangling.At.X.ToString(PositionFormat, System.Globalization.CultureInfo.InvariantCulture)},"
                        + $" {dangling.At.Y.ToString(PositionFormat, System.Globalization.CultureInfo.InvariantCulture)} mm)"
                        + $" — bound to a terminal no longer fitted on {list.Tag}.")
        .ToList();
}
