using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>
/// Sheet furniture for the schedule appendix and titled terminal plans
/// (spec 0.08.11), sharing the frame and header band of spec 0.08.10.
/// </summary>
internal sealed class ScheduleLayout
{
    // ISO 5457: 20mm at the reference binding edge, 10mm elsewhere.
    public const double MarginBindingMm = 20;
    public const double MarginOtherMm = 10;

    /// <summary>
    /// Tables sit 5mm in from the frame on the left.
    /// </summary>
    public const double TableInsetMm = 5;
    public const double BottomInsetMm = 5;

    /// <summary>
    /// Two header rows of 7mm each fill the 14mm band.
    /// </summary>
    public const double HeaderBandHeightMm = 14;
    public const double HeaderRowHeightMm = 7;
    public const double HeaderGapMm = 4;
    public const double HeaderTitleFraction = 0.75;
    public const double HeaderProjectFraction = 0.45;
    public const double HeaderJobFraction = 0.25;

    public const double RowHeightMm = 6;
    public const double HeadingRowHeightMm = 7;
    public const double CellPaddingMm = 1.5;

    public const double NoteGapMm = 4;
    public const double NoteLineHeightMm = 5;

    public const double FrameWeightMm = 0.7;
    public const double SheetEdgeWeightMm = 0.25;
    public const double TableOuterWeightMm = 0.5;
    public const double HeadingRuleWeightMm = 0.35;
    public const double TableRuleWeightMm = 0.25;
    public const double BridgeWeightMm = 0.35;

    public const double TextTitleMm = 3.5;
    public const double TextCellMm = 2.5;
    public const double BridgeTickMm = 2;

    /// <summary>
    /// Index into TerminalColumns, which is the JMP column.
    /// </summary>
    public const int TerminalBridgeColumn = 3;

    /// <summary>
    /// Column widths tune the reference A3 sheet. Other paper scales them
    /// all, so the schedule fits on everything the project prints on.
    /// </summary>
    public static double ReferenceTableWidthMm => A3Landscape.TableWidthMm;

    public static ScheduleLayout ForProject(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        // Paper follows the project's first page; a project without pages falls back to A3
        // landscape.
        var first = project.Pages.Count == 0 ? null : project.Pages[0];
        return first == null
            ? A3Landscape
            : new ScheduleLayout(first.Size, first.Orientation);
    }

    public ScheduleLayout(PageSize size, PageOrientation orientation)
    {
        (PaperWidthMm, PaperHeightMm) = size.Dimensions(orientation);
    }

    public double PaperWidthMm { get; }
    public double PaperHeightMm { get; }
    public (double Width, double Height) Paper => (PaperWidthMm, PaperHeightMm);

    /// <summary>
    /// Reference widths sum to 380mm; ColumnScale stretches or shrinks them to the real table
    /// width.
    /// </summary>
    public static IReadOnlyList<ScheduleColumn> TerminalColumns { get; } = new[]
    {
        new ScheduleColumn("TERM", 16),
        new ScheduleColumn("KIND", 28),
        new ScheduleColumn("mm²", 14),
        new ScheduleColumn("JMP", 12),
        new ScheduleColumn("INTERNAL (PANEL)", 116),
        new ScheduleColumn("WIRE No", 26),
        new ScheduleColumn("EXTERNAL (FIELD)", 116),
        new ScheduleColumn("WIRE No", 26),
        new ScheduleColumn("LOCATION", 26),
    };

    /// <summary>
    /// Reference widths sum to 380mm, matching the terminal columns.
    /// </summary>
    public static IReadOnlyList<ScheduleColumn> DeviceColumns { get; } = new[]
    {
        new ScheduleColumn("TAG", 26),
        new ScheduleColumn("CLASS", 24),
        new ScheduleColumn("DESCRIPTION", 120),
        new ScheduleColumn("SHEETS", 24),
        new ScheduleColumn("SLOT", 30),
        new ScheduleColumn("TYPE", 34),
        new ScheduleColumn("USAGE", 122),
    };

    /// <summary>Reference A3 paper; the column widths are sized for it.</summary>
    public static ScheduleLayout A3Landscape { get; } = new(PageSize.A3, PageOrientation.Landscape);

    public Rect2D Sheet => new(0, 0, PaperWidthMm, PaperHeightMm);

    /// <summary>
    /// Binding margin on the left, 10mm on the top and right; the height subtracts 20mm in total,
    /// leaving 10mm at the bottom.
    /// </summary>
    public Rect2D Frame => new(
        MarginBindingMm,
        MarginOtherMm,
        PaperWidthMm - MarginBindingMm - MarginOtherMm,
        PaperHeightMm - 2 * MarginOtherMm);

    public Rect2D HeaderBand
    {
        get
        {
            // Rect2D is copied and only its height is changed, so the band shares the frame's top,
            // left and width.
            return Frame with { Height = HeaderBandHeightMm };
        }
    }

    /// <summary>Every table on every sheet starts here, so appendix pages line up.</summary>
    public double TableLeftMm => Frame.X + TableInsetMm;
    /// <summary>
    /// Subtracting 10mm leaves 5mm each side of the table inside the frame.
    /// </summary>
    public double TableWidthMm => Frame.Width - 2 * TableInsetMm;

    /// <summary>Factor applied to every reference width to fill the printable width.</summary>
    public double ColumnScale => TableWidthMm / ReferenceTableWidthMm;

    public double ColumnWidthMm(ScheduleColumn column) => column.WidthMm * ColumnScale;

    /// <summary>Top of the heading row, below the header band.</summary>
    public double TableTopMm => Frame.Y + HeaderBandHeightMm + HeaderGapMm;

    public double TableBottomLimitMm => Frame.Bottom - BottomInsetMm;

    public double FirstRowTopMm => TableTopMm + HeadingRowHeightMm;

    /// <summary>
    /// Rounded down so a partial row never crosses the bottom limit.
    /// </summary>
    public int RowsPerPage =>
        (int)((TableBottomLimitMm - FirstRowTopMm) / RowHeightMm);

    /// <summary>
    /// Sums the scaled widths of every column left of index; index 0 returns TableLeftMm.
    /// </summary>
    public double ColumnLeftMm(IReadOnlyList<ScheduleColumn> columns, int index)
    {
        var left = TableLeftMm;
        for (var i = 0; i < index; i++)
        {
            left += ColumnWidthMm(columns[i]);
        }

        return left;
    }

    /// <summary>Baseline that puts a cap-height run centred in a row band.</summary>
    public static double CentredBaselineMm(double bandTopMm, double bandHeightMm, double capHeightMm) =>
        bandTopMm + (bandHeightMm + capHeightMm) / 2;

}
