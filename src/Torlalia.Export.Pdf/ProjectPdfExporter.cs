using PdfSharp.Drawing;
using Torlalia.Core.Documents;
using Torlalia.Export.Pdf.Fonts;
using Torlalia.Export.Pdf.Schedules;
using Torlalia.Rendering;
using Torlalia.Rendering.Sheet;

namespace Torlalia.Export.Pdf;

/// <summary>
/// Renders a project's pages into a PDF — each page's sheet frame through
/// <see cref="Torlalia.Rendering.Sheet.SheetRenderer"/>, then its content through the standard
/// renderer registry.
/// </summary>
/// <remarks>
/// Pages are drawn in the order given, one PDF page each, each with a bookmark. An optional
/// schedule appendix is appended after the pages.
/// </remarks>
public static class ProjectPdfExporter
{
    /// <param name="schedules">The schedule appendix to append after the pages. Ignored when null or empty.</param>
    /// <summary>
    /// Exports <paramref name="pages"/> of <paramref name="project"/> into <paramref name="destination"/>,
    /// in order, one PDF page each — the sheet size and orientation taken from the document's own.
    /// </summary>
    public static void Export(Project project, IEnumerable<Page> pages, Stream destination, ICrossReferenceSource? crossReferences = null, ScheduleAppendix? schedules = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(pages);
        ArgumentNullException.ThrowIfNull(destination);

        // A list is used as it is, and any other sequence is enumerated once, so the count check
        // and the loop see the same pages.
        var sheets = pages as IReadOnlyList<Page> ?? pages.ToList();
        if (sheets.Count == 0)
            throw new ArgumentException("A PDF must have at least one page.", nameof(pages));

        // Fonts are registered *before* the document is built, not when a page is drawn.
        PdfFontRegistry.EnsureRegistered();

        using var document = new PdfSharp.Pdf.PdfDocument();
        Describe(document, project);

        var registry = StandardRendererSet.CreateRegistry();
        foreach (var page in sheets)
        {
            // A foreign page throws before Save, so nothing is written to the destination stream,
            // though earlier pages were already added to the in-memory document.
            if (project.FindPage(page.Id) is null)
                throw new ArgumentException($"Page {page.Number} '{page.Name}' does not belong to this project.", nameof(pages));
            AddSheet(document, registry, project, page, crossReferences);
        }

        // A project with no schedules gets no appendix pages.
        if (schedules is { IsEmpty: false })
            ScheduleAppendixWriter.Append(document, project, schedules);

        // Passing false leaves the stream open, because the caller owns it; the path overload
        // disposes its own file.
        document.Save(destination, false);
    }

    /// <summary>Exports into a file at <paramref name="path"/>, overwriting it.</summary>
    public static void Export(Project project, IEnumerable<Page> pages, string path, ICrossReferenceSource? crossReferences = null, ScheduleAppendix? schedules = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var full = Path.GetFullPath(path);
        var folder = Path.GetDirectoryName(full);
        // Missing folders are created. For a path at a filesystem root the folder is null and
        // nothing is created.
        if (folder is { Length: > 0 }) Directory.CreateDirectory(folder);

        // FileMode.Create truncates any existing file, and FileShare.None keeps other openers out
        // while the PDF is written.
        using var file = new FileStream(full, FileMode.Create, FileAccess.Write, FileShare.None);
        Export(project, pages, file, crossReferences, schedules);
    }

    private static void Describe(PdfSharp.Pdf.PdfDocument document, Project project)
    {
        document.Info.Title = project.Metadata.Title;
        document.Info.Author = project.Metadata.Designer;
        document.Info.Subject = project.Metadata.JobNumber;
        document.Info.Creator = "CrossWyers";
    }

    private static void AddSheet(
        PdfSharp.Pdf.PdfDocument document,
        ElementRendererRegistry registry,
        Project project,
        Page page,
        ICrossReferenceSource? crossReferences)
    {
        // The page's own size, with its orientation applied.
        var (widthMm, heightMm) = page.Size.Dimensions(page.Orientation);

        var output = document.AddPage();
        // The size is set before graphics are taken from the page below.
        output.Width = UnitConversion.Unit(widthMm);
        output.Height = UnitConversion.Unit(heightMm);

        var context = new RenderContext(project, page) { CrossReferences = crossReferences };

        // Disposing the graphics ends drawing on this page before the bookmark is added and the
        // next page begins.
        using (var graphics = XGraphics.FromPdfPage(output))
        {
            var renderer = new PdfSharpRenderer(graphics);
            // The frame is drawn first, so the page content is painted over it.
            SheetRenderer.Render(context, renderer);
            registry.RenderPage(context, renderer);
        }

        // The last argument marks the bookmark entry as opened.
        document.Outlines.Add(BookmarkTitle(page), output, true);
    }

    /// <summary>The sheet's bookmark — its number and, when it has one, its name.</summary>
    private static string BookmarkTitle(Page page) =>
        string.IsNullOrWhiteSpace(page.Name) ? $"{page.Number}" : $"{page.Number} {page.Name}";
}
