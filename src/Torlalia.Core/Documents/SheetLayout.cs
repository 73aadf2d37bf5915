using Torlalia.Core.Geometry;

namespace Torlalia.Core.Documents;

/// <summary>
/// Where a page's frame and drawing area lie on the sheet. Geometry only — nothing is drawn here.
///
/// <para>
/// A renderer needs the drawing frame and the zone bands, and it needs them to agree with the page's own
/// <c>GridRef</c>. Producing them here, from the page and the named constants below, keeps the editor and the
/// drawn sheet in lock-step.
/// </para>
///
/// <code>
///   sheet ............. origin at top-left, y grows down
///   └ frame ........... inset by 20mm binding edge / 10mm others
///       └ drawing area . the frame inset by the zone band
/// </code>
///
/// <para>
/// The drawing area is what <c>GridRef</c> divides: column <c>i</c> spans
/// <c>x + i * ZoneColumnWidth</c> and row <c>j</c> spans <c>y + j * ZoneRowHeight</c>.
/// </para>
/// </summary>
public static class SheetLayout
{
    /// <summary>The binding edge's margin, on the left.</summary>
    public const double MarginBindingMm = 20.0;

    /// <summary>The other three edges' margin.</summary>
    public const double MarginOtherMm = 10.0;

    /// <summary>The depth of each zone band hanging off the inside of the frame.</summary>
    public const double ZoneBandMm = 5.0;

    /// <summary>Distance between a title-block rule and the text it carries.</summary>
    public const double TitleBlockPaddingMm = 1.5;

    /// <summary>Stroke weights shared between the title block's renderer and its layout.</summary>
    public const double FrameWeightMm = 0.70;
    /// <summary>
    /// Used for secondary rules, at half the weight of the frame.
    /// </summary>
    public const double ThinWeightMm = 0.35;

    /// <summary>
    /// Used for the outline of the paper itself, which is lighter than the frame.
    /// </summary>
    public const double SheetEdgeWeightMm = 0.25;

    /// <summary>
    /// Used for the title block's outer box.
    /// </summary>
    public const double TitleBlockOuterWeightMm = 0.50;
    /// <summary>
    /// Used for the title block's inner rules.
    /// </summary>
    public const double TitleBlockInnerWeightMm = 0.25;

    /// <summary>
    /// Text heights in millimetres at 1:1.
    /// </summary>
    public const double TextSmallMm = 2.5;
    /// <summary>
    /// A larger text height, also in millimetres at 1:1.
    /// </summary>
    public const double TextLargeMm = 3.5;

    /// <summary>The whole sheet, origin at the top-left, y growing down.</summary>
    public static Rect2D Sheet(Page page)
    {
        (double width, double height) = page.Size.Dimensions(page.Orientation);
        // The size follows the page's orientation, so a landscape page yields its width and height
        // swapped relative to portrait.
        return new Rect2D(0, 0, width, height);
    }

    /// <summary>The page border itself.</summary>
    public static Rect2D Frame(Page page)
    {
        // The sheet's origin is at zero, so the margins can be used directly as the frame's x and
        // y.
        Rect2D sheet = Sheet(page);
        // The width loses the binding margin on the left and the 10 mm margin on the right. The
        // height loses 20 mm in all, which covers 10 mm top and 10 mm bottom. For example, a 420 ×
        // 297 sheet gives a frame at (20, 10) measuring 390 × 277.
        return new Rect2D(
            MarginBindingMm, MarginOtherMm,
            sheet.Width - MarginBindingMm - MarginOtherMm, sheet.Height - 2 * MarginOtherMm);
    }

    /// <summary>The area <see cref="Page.GridRef"/> divides: the frame inset by the zone band.</summary>
    public static Rect2D DrawingArea(Page page) => Frame(page).Inflate(-ZoneBandMm);

    /// <summary>Width of one of <see cref="Page.GridRef"/>'s columns.</summary>
    public static double ZoneColumnWidth(Page page) => DrawingArea(page).Width / page.GridRef.Columns;

    /// <summary>Height of one of <see cref="Page.GridRef"/>'s rows.</summary>
    public static double ZoneRowHeight(Page page) => DrawingArea(page).Height / page.GridRef.Rows;
}
