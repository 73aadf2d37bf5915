using System.Globalization;
using Torlalia.Core.Documents;

namespace Torlalia.Rendering.Sheet;

/// <summary>The stock sheet designs, registered by template id. Every title block and
/// revision table column is data.</summary>
public static class SheetTemplates
{
    /// <summary>The id of the A3-and-larger default.</summary>
    public const string A3LandscapeDefaultId = "a3-landscape-default";

    /// <summary>The id of the portrait A4 default.</summary>
    public const string A4PortraitDefaultId = "a4-portrait-default";

    /// <summary>The id of the landscape A4 default; it maps to the same template as the
    /// portrait one.</summary>
    public const string A4LandscapeDefaultId = "a4-landscape-default";

    /// <summary>The standard title block row height.</summary>
    private const double RowHeightMm = 10.0;

    /// <summary>The A3-and-larger default sheet design, in A3 and above: landscape A3, A2/A1/A0.</summary>
    public static readonly SheetTemplate A3AndLarger = new(
        Papers: [PageSize.A3, PageSize.A2, PageSize.A1, PageSize.A0],
        TitleBlockWidthMm: 180.0,
        TitleBlockRowHeightMm: RowHeightMm,
        TitleRows:
        [
            new TitleBlockRow([Title(110), JobNumber(30), Revision(40)]),
            new TitleBlockRow([Client(110), Designer(30), Status(40)]),
            new TitleBlockRow([SheetNumber(110), SheetSize(70)]),
        ],
        GridRef: new GridRefSpec(Columns: 8, Rows: 8, LabelsOnAllEdges: true),
        RevisionTable: new RevisionTableSpec(8,
        [
            RevColumn(15), DescriptionColumn(55), DateColumn(30), ByColumn(20),
        ]));

    /// <summary>The A4 default: a 123.6 mm block, the sum of its narrower cells, with the same
    /// 10 mm rows and a finer grid reference frame. It suits both A4 orientations.</summary>
    public static readonly SheetTemplate A4 = new(
        Papers: [PageSize.A4],
        TitleBlockWidthMm: 123.6,
        TitleBlockRowHeightMm: RowHeightMm,
        TitleRows:
        [
            new TitleBlockRow([Title(61.2), JobNumber(25.2), Revision(37.2)]),
            new TitleBlockRow([Client(61.2), Designer(25.2), Status(37.2)]),
            new TitleBlockRow([SheetNumber(61.2), SheetSize(62.4)]),
        ],
        GridRef: new GridRefSpec(Columns: 12, Rows: 12, LabelsOnAllEdges: true),
        RevisionTable: new RevisionTableSpec(5,
        [
            RevColumn(15), DescriptionColumn(55), DateColumn(30), ByColumn(20),
        ]));

    /// <summary>
    /// Both A4 ids map to the one A4 instance, so either orientation resolves to the same rows and
    /// widths.
    /// </summary>
    private static readonly Dictionary<string, SheetTemplate> ById =
        new() { [A3LandscapeDefaultId] = A3AndLarger, [A4PortraitDefaultId] = A4, [A4LandscapeDefaultId] = A4 };

    /// <summary>Every registered template keyed by its template id.</summary>
    public static IReadOnlyDictionary<string, SheetTemplate> All => ById;

    /// <summary>The template a page names, when it is registered and suits the page;
    /// otherwise the default for the page's size.</summary>
    public static SheetTemplate For(Page page)
    {
        ArgumentNullException.ThrowIfNull(page);
        // A registered id on a page it does not suit, such as the A3 id on an A4 page, falls back
        // to the size default rather than failing.
        return ById.TryGetValue(page.TemplateId, out var sheet) && sheet.Suits(page)
            ? sheet
            : DefaultFor(page.Size);
    }

    /// <summary>The default template for a paper size: <see cref="A4"/> for A4, otherwise
    /// <see cref="A3AndLarger"/>.</summary>
    public static SheetTemplate DefaultFor(PageSize size) =>
        size == PageSize.A4 ? A4 : A3AndLarger;

    /// <summary>The revision a sheet's block shows: the most recent entry of the metadata's
    /// revision register, or the standard "no revision" marker on a project with none.</summary>
    public static string CurrentRevision(ProjectMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        // The register's last entry counts as the current one, so the register is expected to be
        // in issue order.
        return metadata.Revisions.Count == 0 ? NoRevisionMark : metadata.Revisions[^1].Rev;
    }

    private const string NoRevisionMark = "-";

    /// <summary>
    /// Each cell factory pairs a caption with a value reader taking the page and the project
    /// metadata; the widths come from the template rows.
    /// </summary>
    private static TitleBlockCell Title(double widthMm) => new(widthMm, "TITLE", (_, metadata) => metadata.Title);
    private static TitleBlockCell JobNumber(double widthMm) => new(widthMm, "JOB No", (_, metadata) => metadata.JobNumber);
    private static TitleBlockCell Client(double widthMm) => new(widthMm, "CLIENT", (_, metadata) => metadata.Client);
    private static TitleBlockCell Designer(double widthMm) => new(widthMm, "DESIGNER", (_, metadata) => metadata.Designer);
    private static TitleBlockCell Status(double widthMm) => new(widthMm, "STATUS", (_, metadata) => metadata.DrawingStatus);
    /// <summary>
    /// Sheet cells read the page only, so they can differ from sheet to sheet while the other cells
    /// repeat the project metadata.
    /// </summary>
    private static TitleBlockCell SheetNumber(double widthMm) => new(widthMm, "SHEET", (page, _) => $"Sheet {page.Number}");
    private static TitleBlockCell SheetSize(double widthMm) => new(widthMm, "SHEET SIZE", (page, _) => page.Size.ToString());
    private static TitleBlockCell Revision(double widthMm) => new(widthMm, "REV", (_, metadata) => CurrentRevision(metadata));

    private static RevisionColumn RevColumn(double widthMm) => new(widthMm, "REV", entry => entry.Rev);
    private static RevisionColumn DescriptionColumn(double widthMm) => new(widthMm, "DESCRIPTION", entry => entry.Description);
    /// <summary>
    /// The invariant culture and a fixed pattern keep the date text the same on every machine.
    /// </summary>
    private static RevisionColumn DateColumn(double widthMm) => new(widthMm, "DATE", entry => entry.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
    private static RevisionColumn ByColumn(double widthMm) => new(widthMm, "BY", entry => entry.By);
}
