using Torlalia.Core.Documents;

namespace Torlalia.Rendering.Sheet;

/// <summary>
/// One column of the revision table: its width and what it shows.
/// </summary>
/// <param name="WidthMm">The millimetres the column occupies on the sheet.</param>
/// <param name="Heading">The column heading printed at the top.</param>
/// <param name="Value">What the column shows for one entry.</param>
public sealed record RevisionColumn(
    double WidthMm,
    string Heading,
    Func<RevisionEntry, string> Value);

/// <summary>
/// Where the revision table's pieces sit, before anything is drawn: its columns, which
/// entries show, and how many are hidden behind the cue.
/// </summary>
/// <param name="MaxRows">How many entries show.</param>
/// <param name="Columns">Left to right.</param>
public sealed record RevisionTableSpec(
    int MaxRows,
    IReadOnlyList<RevisionColumn> Columns)
{
    /// <summary>One row's height.</summary>
    public const double RowHeightMm = 5.5;

    /// <summary>
    /// An empty column list gives a width of 0.
    /// </summary>
    public double WidthMm => Columns.Sum(column => column.WidthMm);

    /// <summary>
    /// The widest column; the first of them on a tie.
    /// </summary>
    public int CueColumn
    {
        get
        {
            // Index 0 is the starting best, so an empty column list still returns 0, which is not
            // a valid index then.
            var widest = 0;
            for (var index = 1; index < Columns.Count; index++)
            {
                // The strict greater-than keeps the earlier column on a tie.
                if (Columns[index].WidthMm > Columns[widest].WidthMm)
                    widest = index;
            }

            return widest;
        }
    }

    /// <summary>
    /// The entries a drawing shows: the newest <see cref="MaxRows"/>, newest first.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="history"/> is <see langword="null"/>.</exception>
    public IReadOnlyList<RevisionEntry> VisibleRows(IReadOnlyList<RevisionEntry> history)
    {
        ArgumentNullException.ThrowIfNull(history);
        // The history is taken as oldest first; reversing puts the newest on top. Fewer entries
        // than MaxRows show them all, and a MaxRows of 0 or less shows none.
        return [.. history.Reverse().Take(MaxRows)];
    }

    /// <summary>How many entries the cue counts: those beyond <see cref="MaxRows"/>.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="history"/> is <see langword="null"/>.</exception>
    public int HiddenCount(IReadOnlyList<RevisionEntry> history)
    {
        ArgumentNullException.ThrowIfNull(history);
        // The clamp keeps the count at 0 when the history is shorter than MaxRows; for example, 12
        // entries with MaxRows 8 hide 4.
        return Math.Max(0, history.Count - MaxRows);
    }

    /// <summary>
    /// The table's rows: none for an empty history; otherwise the headings, one row per
    /// visible entry, and a row for the cue when entries are hidden.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="history"/> is <see langword="null"/>.</exception>
    public int RowCountFor(IReadOnlyList<RevisionEntry> history)
    {
        ArgumentNullException.ThrowIfNull(history);
        // For example, 12 entries with MaxRows 8 give 1 heading + 8 entries + 1 cue = 10 rows; 3
        // entries give 4 with no cue.
        return history.Count == 0
            ? 0
            : 1 + Math.Min(history.Count, MaxRows) + (HiddenCount(history) > 0 ? 1 : 0);
    }

    /// <summary>The cue's words.</summary>
    public static string HiddenCue(int hidden) =>
        hidden == 1
            ? "+1 earlier revision in project"
            : $"+{hidden} earlier revisions in project";
}
