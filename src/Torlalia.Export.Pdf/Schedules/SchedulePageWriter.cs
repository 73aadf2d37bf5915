using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>
/// Composes one PDF page from one slice of a schedule and the document that holds it — the page
/// furniture in <see cref="ScheduleFurniture"/>, the table this file lays out, and the notes set
/// under it. Nothing here knows what the schedule means.
/// </summary>
internal static class SchedulePageWriter
{
    /// <summary>Composes one page of <paramref name="table"/>, honouring <paramref name="page"/>'s slice of it.</summary>
    public static PdfPage Write(PdfDocument document, ScheduleLayout sheet, ProjectMetadata metadata,
        ScheduleTable table, SchedulePage page, int sheetNumber, int sheetCount)
    {
        var (width, height) = sheet.Paper;
        var pdf = document.AddPage();
        // The paper size is given in millimetres and converted here, so every later coordinate on
        // this page can stay in millimetres.
        pdf.Width = UnitConversion.Unit(width);
        pdf.Height = UnitConversion.Unit(height);

        // The graphics context must be disposed before the page is returned; the using declaration
        // ends it when Write exits, after all drawing.
        using var gfx = XGraphics.FromPdfPage(pdf);
        var renderer = new PdfSharpRenderer(gfx);
        var text = new ScheduleText(gfx);

        ScheduleFurniture.Draw(renderer, text, sheet, metadata,
            ScheduleFurniture.TitleOf(table.Title, page.Continued), table.Subtitle, sheetNumber, sheetCount);

        // A notes-only page has no rows to stand beside, so the notes open under the heading.
        var notesTop = page.RowCount > 0 || !page.ShowNotes
            ? DrawTable(renderer, text, sheet, table, page)
            : sheet.TableTopMm - ScheduleLayout.NoteGapMm;

        if (page.ShowNotes)
            ScheduleNoteBlock.Draw(renderer, text, sheet, table.NoteHeading ?? string.Empty, table.NoteLines, notesTop);

        return pdf;
    }

    /// <summary>Draws the ruled grid, its headings and the page's rows; returns the grid's bottom edge, used to set the notes under it.</summary>
    private static double DrawTable(ISchematicRenderer renderer, ScheduleText text,
        ScheduleLayout sheet, ScheduleTable table, SchedulePage page)
    {
        var left = sheet.TableLeftMm;
        var width = sheet.TableWidthMm;
        var top = sheet.TableTopMm;
        var firstRowTop = sheet.FirstRowTopMm;
        // A page's grid is as tall as its rows, not as the full frame.
        var bottom = firstRowTop + page.RowCount * ScheduleLayout.RowHeightMm;

        // The 0.5 outer rule, the 0.35 rule under the headings and the 0.25 inner rules are
        // deliberately different weights, so the frame and heading band read heavier than the cell
        // grid.
        var rule = new StrokeSpec(RenderInk.Ink, ScheduleLayout.TableOuterWeightMm);
        var faint = new StrokeSpec(RenderInk.Ink, ScheduleLayout.TableRuleWeightMm);

        // The rectangle supplies the outer edges, so the row and column loops below skip index 0
        // and the last edge. With no rows, bottom equals firstRowTop and only the heading band is
        // framed.
        renderer.DrawRect(new(left, top, width, bottom - top), rule);
        renderer.DrawLine(new(left, firstRowTop), new(left + width, firstRowTop),
            new(RenderInk.Ink, ScheduleLayout.HeadingRuleWeightMm));

        // This draws only the lines between rows; the first row's top is the heading rule and the
        // last row's bottom is the rectangle's edge.
        for (var row = 1; row < page.RowCount; row++)
        {
            var y = firstRowTop + row * ScheduleLayout.RowHeightMm;
            renderer.DrawLine(new(left, y), new(left + width, y), faint);
        }

        // Column 0's left edge is the rectangle's own side, so vertical rules start at column 1.
        for (var column = 1; column < table.Columns.Count; column++)
        {
            var x = sheet.ColumnLeftMm(table.Columns, column);
            renderer.DrawLine(new(x, top), new(x, bottom), faint);
        }

        DrawHeadings(renderer, text, sheet, table, top);
        // Page rows are a window onto the table's rows. Row r of this page is table row
        // FirstRowIndex + r, and its top sits 6 mm lower per row.
        for (var row = 0; row < page.RowCount; row++)
            DrawRow(renderer, text, sheet, table, table.Rows[page.FirstRowIndex + row],
                firstRowTop + row * ScheduleLayout.RowHeightMm);

        // Bridges are drawn after the rows so their lines and crossbars lie on top of the cell
        // text and rules.
        DrawBridges(renderer, sheet, table, page, firstRowTop, bottom);

        return bottom;
    }

    private static void DrawHeadings(ISchematicRenderer renderer, ScheduleText text,
        ScheduleLayout sheet, ScheduleTable table, double topMm)
    {
        // The heading band is 7 mm tall, against 6 mm for a row, with text centred in each at 2.5
        // size.
        var baseline = ScheduleLayout.CentredBaselineMm(topMm, ScheduleLayout.HeadingRowHeightMm, ScheduleLayout.TextCellMm);

        for (var column = 0; column < table.Columns.Count; column++)
            Cell(renderer, text, new(table.Columns[column].Heading, Bold: true),
                sheet.ColumnLeftMm(table.Columns, column), sheet.ColumnWidthMm(table.Columns[column]), baseline);
    }

    private static void DrawRow(ISchematicRenderer renderer, ScheduleText text,
        ScheduleLayout sheet, ScheduleTable table, ScheduleRow row, double topMm)
    {
        var baseline = ScheduleLayout.CentredBaselineMm(topMm, ScheduleLayout.RowHeightMm, ScheduleLayout.TextCellMm);

        // A row may carry fewer cells than the table has columns; the rest are left blank.
        var columns = Math.Min(table.Columns.Count, row.Cells.Count);

        for (var column = 0; column < columns; column++)
            Cell(renderer, text, row.Cells[column],
                sheet.ColumnLeftMm(table.Columns, column), sheet.ColumnWidthMm(table.Columns[column]), baseline);
    }

    /// <summary>
    /// Ties together every run of rows that continue one circuit, in the column named for it, with
    /// a short crossbar where the line meets a row. Nothing is drawn unless the schedule names a
    /// bridge column.
    /// </summary>
    private static void DrawBridges(ISchematicRenderer renderer, ScheduleLayout sheet, ScheduleTable table,
        SchedulePage page, double firstRowTopMm, double bottomMm)
    {
        // A bridge column past the last column is ignored rather than indexed.
        if (table.BridgeColumn is not { } column || column >= table.Columns.Count)
            return;

        var stroke = new StrokeSpec(RenderInk.Ink, ScheduleLayout.BridgeWeightMm);
        // The line runs down the middle of the bridge column.
        var x = sheet.ColumnLeftMm(table.Columns, column) + sheet.ColumnWidthMm(table.Columns[column]) / 2;

        // A row's centre on this page.
        double CentreOf(int rowOnPage) => firstRowTopMm + (rowOnPage + 0.5) * ScheduleLayout.RowHeightMm;

        // A short crossbar over the bridge line, marking the row it meets.
        void DrawTick(double yMm)
        {
            const double Reach = ScheduleLayout.BridgeTickMm;
            renderer.DrawLine(new(x - Reach, yMm), new(x + Reach, yMm), stroke);
        }

        // A run that opened on the page before this one carries on from its top edge.
        if (page.RowCount > 0 && page.FirstRowIndex > 0 && table.Rows[page.FirstRowIndex - 1].BridgeToNext)
        {
            // This line starts at the first row's top, not the grid's top, so it does not cross
            // the heading band.
            renderer.DrawLine(new(x, firstRowTopMm), new(x, CentreOf(0)), stroke);
            DrawTick(CentreOf(0));
        }

        for (var row = 0; row < page.RowCount; row++)
        {
            if (!table.Rows[page.FirstRowIndex + row].BridgeToNext)
                continue;

            var from = CentreOf(row);
            var last = row + 1 >= page.RowCount;
            // On the page's last row the line runs to the grid's bottom. The run picks up again at
            // the top of the next page's rows.
            var to = last ? bottomMm : CentreOf(row + 1);

            renderer.DrawLine(new(x, from), new(x, to), stroke);
            DrawTick(from);

            // The last row's line runs on to the bottom edge without a crossbar.
            if (!last)
                DrawTick(to);
        }
    }

    /// <summary>Draws one cell, voiding whatever will not fit the column — the same decision the circuit labels make.</summary>
    private static void Cell(ISchematicRenderer renderer, ScheduleText text,
        ScheduleCell cell, double leftMm, double widthMm, double baselineMm)
    {
        // An empty cell draws nothing, so it costs no measurement.
        if (cell.Text.Length == 0)
            return;

        // Three millimetres between a cell's text and its walls keeps the text clear of the
        // column rules either side of it.
        var fitted = text.Fit(cell.Text, ScheduleLayout.TextCellMm, cell.Bold, widthMm - 2 * ScheduleLayout.CellPaddingMm);
        // Fit may return an empty string when not even a shortened form fits; the cell is then
        // left blank rather than overflowing.
        if (fitted.Length == 0)
            return;

        // The 1.5 mm inset is half of the 3 mm reserved above, centring the allowance between the
        // two walls.
        renderer.DrawText(fitted, new(leftMm + ScheduleLayout.CellPaddingMm, baselineMm),
            new(ScheduleLayout.TextCellMm, TextAnchor.LeftBaseline, Bold: cell.Bold));
    }
}
