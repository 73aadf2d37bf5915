/*
 * Draws an outlined note box a fixed gap below a table's content, as wide as the table, with a
 * bold heading band followed by one band per line.
 */
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>Short note box under a table (spec 0.08.11): heading line, then one line per row.</summary>
internal static class ScheduleNoteBlock
{
    /// <summary>
    /// The height covers the heading plus the lines, each one note line tall, so three lines give 4
    /// × 5 = 20 mm.
    /// </summary>
    public static double HeightMm(int lines) =>
        (1 + lines) * ScheduleLayout.NoteLineHeightMm;

    public static void Draw(ISchematicRenderer renderer, ScheduleText text, ScheduleLayout sheet,
        string heading, IReadOnlyList<string> lines, double contentBottomMm)
    {
        var top = contentBottomMm + ScheduleLayout.NoteGapMm;
        var height = HeightMm(lines.Count);
        var width = sheet.TableWidthMm;
        var left = sheet.TableLeftMm;

        renderer.DrawRect(new Rect2D(left, top, width, height),
            new StrokeSpec(RenderInk.Ink, ScheduleLayout.TableOuterWeightMm, LineStyle.Solid));

        Line(renderer, text, heading, left, top, width, bold: true);
        // An empty line draws nothing but still takes its band.
        for (var index = 0; index < lines.Count; index++)
        {
            var lineTop = top + (index + 1) * ScheduleLayout.NoteLineHeightMm;
            Line(renderer, text, lines[index], left, lineTop, width, bold: false);
        }
    }

    static void Line(ISchematicRenderer renderer, ScheduleText text, string line,
        double leftMm, double topMm, double widthMm, bool bold)
    {
        // The baseline is centred in the note-line band instead of Field's default header-row
        // band, so a line with its top at 100 gets 100 + (5 + 2.5) / 2 = 103.75.
        var baseline = ScheduleLayout.CentredBaselineMm(
            topMm, ScheduleLayout.NoteLineHeightMm, ScheduleLayout.TextCellMm);
        ScheduleFurniture.Field(renderer, text, line, leftMm, topMm, widthMm,
            ScheduleLayout.TextCellMm, bold, baseline);
    }
}
