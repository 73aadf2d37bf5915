using System.Globalization;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>
/// Sheet furniture shared by the schedule appendix and the terminal plans
/// (spec 0.08.11): frame, header band and grid in one vector language, so a
/// schedule sheet and a drawing sheet read as one document.
/// </summary>
internal static class ScheduleFurniture
{
    /// <summary>
    /// Printed before the job number in the header's second row.
    /// </summary>
    const string JobCaption = "JOB No";

    /// <summary>Marker appended to a heading that continues onto the next sheet.</summary>
    public const string ContinuedSuffix = " (CONTINUED)";

    /// <summary>A section heading, marked when it spills onto a further sheet.</summary>
    public static string TitleOf(string title, bool continued) =>
        continued ? title + ContinuedSuffix : title;

    /// <summary>
    /// The sheet frame and header band. <paramref name="title"/> and
    /// <paramref name="subtitle"/> name the section on the sheet.
    /// </summary>
    public static void Draw(ISchematicRenderer renderer, ScheduleText text, ScheduleLayout sheet,
        ProjectMetadata metadata, string title, string subtitle, int sheetNumber, int sheetCount)
    {
        // Sheet edge first, then the heavier frame inside the margins.
        renderer.DrawRect(sheet.Sheet, new StrokeSpec(RenderInk.Ink,
            ScheduleLayout.SheetEdgeWeightMm, LineStyle.Solid));
        renderer.DrawRect(sheet.Frame, new StrokeSpec(RenderInk.Ink,
            ScheduleLayout.FrameWeightMm, LineStyle.Solid));

        var band = sheet.HeaderBand;
        renderer.DrawRect(band, new StrokeSpec(RenderInk.Ink,
            ScheduleLayout.TableOuterWeightMm, LineStyle.Solid));

        // Splits the band into the title row and the project row, each HeaderRowHeightMm high.
        var divider = band.Y + ScheduleLayout.HeaderRowHeightMm;
        renderer.DrawLine(new Point2D(band.X, divider), new Point2D(band.Right, divider),
            new StrokeSpec(RenderInk.Ink, ScheduleLayout.HeadingRuleWeightMm, LineStyle.Solid));

        // With HeaderTitleFraction 0.75 the title gets three quarters of the band; the sheet count
        // is right-aligned in the rest.
        var titleColumn = band.Width * ScheduleLayout.HeaderTitleFraction;
        Field(renderer, text, title, band.X, band.Y, titleColumn, ScheduleLayout.TextTitleMm, bold: true);
        RightField(renderer, text,
            "Sheet " + sheetNumber.ToString(CultureInfo.InvariantCulture) + " of " +
            sheetCount.ToString(CultureInfo.InvariantCulture),
            band.X + titleColumn, band.Y, band.Width - titleColumn);

        // The second row is split 0.45 project, 0.25 job, and the remaining 0.30 for the subtitle.
        var rowTop = band.Y + ScheduleLayout.HeaderRowHeightMm;
        var projectColumn = band.Width * ScheduleLayout.HeaderProjectFraction;
        var jobColumn = band.Width * ScheduleLayout.HeaderJobFraction;
        Field(renderer, text, metadata.Title, band.X, rowTop, projectColumn, ScheduleLayout.TextCellMm, false);
        // The job cell, caption included, is left empty when there is no job number.
        if (!string.IsNullOrWhiteSpace(metadata.JobNumber))
        {
            Field(renderer, text, JobCaption + "  " + metadata.JobNumber,
                band.X + projectColumn, rowTop, jobColumn, ScheduleLayout.TextCellMm, false);
        }
        if (!string.IsNullOrEmpty(subtitle))
        {
            RightField(renderer, text, subtitle, band.X + projectColumn + jobColumn, rowTop,
                band.Width - projectColumn - jobColumn);
        }
    }

    /// <summary>Left-aligned text in a header cell, fitted to its width.</summary>
    public static void Field(ISchematicRenderer renderer, ScheduleText text,
        string value, double leftMm, double topMm, double widthMm, double heightMm,
        bool bold, double? baselineMm = null)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        // Padding is taken off both sides before fitting, so text never touches the cell rules.
        var fitted = text.Fit(value, heightMm, bold, widthMm - ScheduleLayout.CellPaddingMm * 2);
        // Fit may return nothing when the cell is too narrow; then nothing is drawn.
        if (fitted.Length == 0)
        {
            return;
        }

        // Without an explicit baseline the text is centred in a header-row height, which only
        // suits header cells.
        var baseline = baselineMm ?? ScheduleLayout.CentredBaselineMm(
            topMm, ScheduleLayout.HeaderRowHeightMm, heightMm);
        renderer.DrawText(fitted, new Point2D(leftMm + ScheduleLayout.CellPaddingMm, baseline),
            new TextSpec(heightMm, TextAnchor.LeftBaseline, RenderInk.Ink, bold));
    }

    /// <summary>Right-aligned text in a header cell, fitted to its width.</summary>
    public static void RightField(ISchematicRenderer renderer, ScheduleText text,
        string value, double leftMm, double topMm, double widthMm)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        var fitted = text.Fit(value, ScheduleLayout.TextCellMm, false,
            widthMm - ScheduleLayout.CellPaddingMm * 2);
        if (fitted.Length == 0)
        {
            return;
        }

        // End anchor at the right edge less padding keeps the right-aligned text inside the cell.
        renderer.DrawText(fitted, new Point2D(leftMm + widthMm - ScheduleLayout.CellPaddingMm,
            ScheduleLayout.CentredBaselineMm(topMm, ScheduleLayout.HeaderRowHeightMm, ScheduleLayout.TextCellMm)),
            new TextSpec(ScheduleLayout.TextCellMm, TextAnchor.RightBaseline, RenderInk.Ink));
    }
}
