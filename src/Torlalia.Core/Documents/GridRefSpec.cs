namespace Torlalia.Core.Documents;

public sealed record GridRefSpec(int Columns, int Rows, bool LabelsOnAllEdges)
{
    /// <summary>
    /// Rows are labelled by single letters, so a row count above 26 would run past "Z" into other
    /// characters.
    /// </summary>
    public const int MaxLetterRows = 26;

    /// <summary>
    /// Eight numbered columns by four lettered rows, labels 1-8 and A-D.
    /// </summary>
    public static readonly GridRefSpec Default = new(Columns: 8, Rows: 4, LabelsOnAllEdges: true);

    /// <summary>Row letter by 0-based index: 0 -> "A", 25 -> "Z".</summary>
    public string RowLabel(int rowIndex) => ((char)('A' + rowIndex)).ToString();

    /// <summary>Column number by 0-based index: 0 -> "1".</summary>
    public string ColumnLabel(int columnIndex) => (columnIndex + 1).ToString();
}
