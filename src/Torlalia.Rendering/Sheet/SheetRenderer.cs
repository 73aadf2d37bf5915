namespace Torlalia.Rendering.Sheet;

using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

/// <summary>
/// Draws the sheet template: sheet edge, border frame, drawing area, grid-reference
/// zones, the title block and the optional revision table.
///
/// The structure is read from the template, never hard-coded: the title block's
/// vertical rules come from <see cref="SheetTemplate.CellDividers"/>, and the cells
/// and their reading order from <see cref="SheetTemplate.TitleRows"/>.
/// </summary>
public static class SheetRenderer
{
  /// <summary>
  /// Assumed glyph advance width as a fraction of the glyph height.
  /// </summary>
  private const double ValueAdvanceRatio = 0.62;

  /// <summary>Smallest height a value may shrink to on a single line before it is wrapped.</summary>
  private const double MinSingleLineMm = 2.0;

  /// <summary>Smallest height of the two wrapped lines.</summary>
  private const double MinWrappedMm = 1.8;

  /// <summary>Gap between the two wrapped lines.</summary>
  private const double WrapGapMm = 0.4;

  public static void Render(RenderContext context, ISchematicRenderer renderer)
  {
    Page page = context.Page;
    var template = SheetTemplates.For(page);
    ProjectMetadata metadata = context.Project.Metadata;

    // Edge, frame, grid, then title block and revisions: later elements are drawn over earlier
    // ones.
    DrawSheetEdge(page, renderer);
    DrawFrame(page, renderer);
    DrawGridReferences(page, renderer);
    DrawTitleBlock(template, page, metadata, renderer);
    DrawRevisionTable(template, page, metadata, renderer);
  }

  /// <summary>The cut edge of the sheet, hairline.</summary>
  private static void DrawSheetEdge(Page page, ISchematicRenderer renderer)
      => renderer.DrawRect(SheetLayout.Sheet(page), new StrokeSpec(RenderInk.Ink, SheetLayout.SheetEdgeWeightMm));

  private static void DrawFrame(Page page, ISchematicRenderer renderer)
      => renderer.DrawRect(SheetLayout.Frame(page), new StrokeSpec(RenderInk.Ink, SheetLayout.FrameWeightMm));

  private static void DrawGridReferences(Page page, ISchematicRenderer renderer)
  {
    Rect2D frame = SheetLayout.Frame(page);
    Rect2D drawing = SheetLayout.DrawingArea(page);
    GridRefSpec spec = page.GridRef;
    StrokeSpec rule = new(RenderInk.Ink, SheetLayout.ThinWeightMm);

    bool alsoOnFrame = spec.LabelsOnAllEdges;

    renderer.DrawRect(drawing, rule);

    double columnWidth = SheetLayout.ZoneColumnWidth(page);
    for (int column = 0; column < spec.Columns; column++)
    {
      double x = drawing.X + column * columnWidth;
      string label = spec.ColumnLabel(column);
      // Column 0 starts at the drawing-area edge, which the drawing rectangle already draws, so no
      // rule is added there.
      if (column > 0)
      {
        renderer.DrawLine(new Point2D(x, frame.Y), new Point2D(x, drawing.Y), rule);
        if (alsoOnFrame)
          renderer.DrawLine(new Point2D(x, drawing.Bottom), new Point2D(x, frame.Bottom), rule);
      }
      // Zone labels take the 5 mm strip above the drawing area, and the strip below only when
      // labels go on all edges.
      DrawZoneLabel(label, new Rect2D(x, frame.Y, columnWidth, SheetLayout.ZoneBandMm), renderer);
      if (alsoOnFrame)
        DrawZoneLabel(label, new Rect2D(x, drawing.Bottom, columnWidth, SheetLayout.ZoneBandMm), renderer);
    }

    double rowHeight = SheetLayout.ZoneRowHeight(page);
    for (int row = 0; row < spec.Rows; row++)
    {
      double y = drawing.Y + row * rowHeight;
      string label = spec.RowLabel(row);
      if (row > 0)
      {
        renderer.DrawLine(new Point2D(frame.X, y), new Point2D(drawing.X, y), rule);
        if (alsoOnFrame)
          renderer.DrawLine(new Point2D(drawing.Right, y), new Point2D(frame.Right, y), rule);
      }
      DrawZoneLabel(label, new Rect2D(frame.X, y, 5, rowHeight), renderer);
      if (alsoOnFrame)
        DrawZoneLabel(label, new Rect2D(drawing.Right, y, 5, rowHeight), renderer);
    }
  }

  private static void DrawZoneLabel(string label, Rect2D cell, ISchematicRenderer renderer)
      => renderer.DrawText(label, new Point2D(cell.Centre.X, cell.Centre.Y + 1.25),
          new TextSpec(SheetLayout.TextSmallMm, TextAnchor.CentreBaseline));

  private static void DrawTitleBlock(SheetTemplate template, Page page, ProjectMetadata metadata, ISchematicRenderer renderer)
  {
    Rect2D table = template.TitleBlock(page);
    double rowHeight = template.TitleBlockRowHeightMm;
    var rows = template.TitleRows;
    StrokeSpec rule = new(RenderInk.Ink, SheetLayout.TitleBlockOuterWeightMm);
    StrokeSpec interior = new(RenderInk.Ink, SheetLayout.TitleBlockInnerWeightMm);

    renderer.DrawRect(table, rule);

    // Row rules start at 1 because the outer rectangle already draws the top edge. Each band is
    // the same height, so the rules fall at multiples of rowHeight.
    for (int row = 1; row < rows.Count; row++)
    {
      double y = table.Y + row * rowHeight;
      renderer.DrawLine(new Point2D(table.X, y), new Point2D(table.Right, y), interior);
    }

    foreach (TitleBlockDivider divider in template.CellDividers())
    {
      double x = table.X + divider.OffsetMm;
      double top = table.Y + divider.FirstRowIndex * rowHeight;
      // LastRowIndex is inclusive, so the rule runs to the bottom of that band.
      double bottom = table.Y + (divider.LastRowIndex + 1) * rowHeight;
      renderer.DrawLine(new Point2D(x, top), new Point2D(x, bottom), interior);
    }

    for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
    {
      double left = table.X;
      double top = table.Y + rowIndex * rowHeight;
      // Cells run left to right by their widths. They are not clipped to the table, so the widths
      // in each row are expected to add up to the block width.
      foreach (TitleBlockCell cell in rows[rowIndex].Cells)
      {
        DrawField(cell.Caption, cell.Value(page, metadata), left, top, rowHeight, cell.WidthMm, renderer);
        left += cell.WidthMm;
      }
    }
  }

  /// <summary>
  /// The revision table. Omitted when the template's spec gives it no rows.
  /// </summary>
  private static void DrawRevisionTable(SheetTemplate template, Page page, ProjectMetadata metadata, ISchematicRenderer renderer)
  {
    RevisionTableSpec spec = template.RevisionTable;
    var revisions = metadata.Revisions;
    int rows = spec.RowCountFor(revisions);
    if (rows == 0)
      return;

    Rect2D table = template.RevisionTableRect(page, rows);
    var columns = spec.Columns;
    StrokeSpec rule = new(RenderInk.Ink, SheetLayout.TitleBlockOuterWeightMm);
    StrokeSpec interior = new(RenderInk.Ink, SheetLayout.TitleBlockInnerWeightMm);

    renderer.DrawRect(table, rule);

    for (int row = 1; row < rows; row++)
    {
      double y = table.Y + row * RevisionTableSpec.RowHeightMm;
      renderer.DrawLine(new Point2D(table.X, y), new Point2D(table.Right, y), interior);
    }

    double left = 0;
    // The loop stops before the last column because the outer rectangle already draws its right
    // edge.
    for (int column = 0; column < columns.Count - 1; column++)
    {
      left += columns[column].WidthMm;
      double x = table.X + left;
      renderer.DrawLine(new Point2D(x, table.Y), new Point2D(x, table.Bottom), interior);
    }

    // Row 0 is the heading row, so revision entries start at row 1.
    DrawRevisionRow(spec, table, 0, column => columns[column].Heading, renderer);

    var visible = spec.VisibleRows(revisions);
    for (int i = 0; i < visible.Count; i++)
    {
      var entry = visible[i];
      DrawRevisionRow(spec, table, i + 1, column => columns[column].Value(entry), renderer);
    }

    // The cue goes in the last row, and only in the cue column. This assumes RowCountFor reserved
    // that row and left it empty of visible entries.
    int omitted = spec.HiddenCount(revisions);
    if (omitted > 0)
      DrawRevisionRow(spec, table, rows - 1,
          column => column == spec.CueColumn ? RevisionTableSpec.HiddenCue(omitted) : "",
          renderer);
  }

  /// <summary>
  /// One revision row, its cell texts on a shared baseline.
  /// </summary>
  private static void DrawRevisionRow(RevisionTableSpec spec, Rect2D table, int row, Func<int, string> cell, ISchematicRenderer renderer)
  {
    // Row pitch is 5.5 mm. The baseline sits 1.5 mm of padding plus one 2.5 mm text height below
    // the row's top edge, matching the title-block captions.
    double baseline = table.Y + row * RevisionTableSpec.RowHeightMm
        + SheetLayout.TitleBlockPaddingMm + SheetLayout.TextSmallMm;

    double left = table.X;
    for (int column = 0; column < spec.Columns.Count; column++)
    {
      string text = cell(column);
      if (text.Length > 0)
        renderer.DrawText(text,
            new Point2D(left + SheetLayout.TitleBlockPaddingMm, baseline),
            new TextSpec(SheetLayout.TextSmallMm, TextAnchor.LeftBaseline));
      left += spec.Columns[column].WidthMm;
    }
  }

  /// <summary>
  /// One caption and its value. The caption sits at the top of the cell; an empty
  /// value adds no text.
  ///
  /// The value is drawn bold on the cell's bottom line. When it does not fit the
  /// usable width it is shrunk, and when shrinking alone would take it below the
  /// single-line minimum it is split near the middle into two shorter lines.
  /// </summary>
  private static void DrawField(string caption, string value, double cellLeft, double cellTop,
      double rowHeight, double cellWidth, ISchematicRenderer renderer)
  {
    double textLeft = cellLeft + SheetLayout.TitleBlockPaddingMm;

    double captionBaseline = cellTop + SheetLayout.TitleBlockPaddingMm + SheetLayout.TextSmallMm;
    renderer.DrawText(caption, new Point2D(textLeft, captionBaseline),
        new TextSpec(SheetLayout.TextSmallMm, TextAnchor.LeftBaseline));

    if (string.IsNullOrEmpty(value))
      return;

    double valueBaseline = cellTop + rowHeight - SheetLayout.TitleBlockPaddingMm;
    double usableMm = cellWidth - 3;

    // A cell 3 mm wide or narrower has no usable width left, so the value is drawn at full size
    // rather than shrunk toward zero or below.
    if (usableMm <= 0 || Fits(value, SheetLayout.TextLargeMm, usableMm))
    {
      renderer.DrawText(value, new Point2D(textLeft, valueBaseline),
          new TextSpec(SheetLayout.TextLargeMm, TextAnchor.LeftBaseline, RenderInk.Ink, Bold: true));
      return;
    }

    // Font height at which the value's estimated width equals the usable width. For example, 31 mm
    // usable and a 25-character value give 31 / (0.62 × 25) = 2.0 mm, which still counts as a
    // single line.
    double heightMm = usableMm / (ValueAdvanceRatio * value.Length);
    if (heightMm >= MinSingleLineMm)
    {
      renderer.DrawText(value, new Point2D(textLeft, valueBaseline),
          new TextSpec(heightMm, TextAnchor.LeftBaseline, RenderInk.Ink, Bold: true));
      return;
    }

    var (line1, line2) = SplitNearMiddle(value);
    int longest = Math.Max(line1.Length, line2.Length);
    // Sized by the longer half, then clamped to between 1.8 and 2.5 mm. Below the floor a long
    // half can run past the usable width; the split is not repeated.
    double wrappedHeight = Math.Max(MinWrappedMm, Math.Min(2.5,
        usableMm / (ValueAdvanceRatio * longest)));
    // The first line sits one line height plus the gap above the bottom baseline, so the second
    // line keeps the baseline that single-line values use.
    renderer.DrawText(line1, new Point2D(textLeft, valueBaseline - wrappedHeight - WrapGapMm),
        new TextSpec(wrappedHeight, TextAnchor.LeftBaseline, RenderInk.Ink, Bold: true));
    renderer.DrawText(line2, new Point2D(textLeft, valueBaseline),
        new TextSpec(wrappedHeight, TextAnchor.LeftBaseline, RenderInk.Ink, Bold: true));
  }

  /// <summary>
  /// Width is estimated as height × 0.62 per character, with no per-glyph metrics. For example, 3.5
  /// mm text gives about 2.17 mm per character.
  /// </summary>
  private static bool Fits(string value, double heightMm, double usableMm)
      => ValueAdvanceRatio * heightMm * value.Length <= usableMm;

  /// <summary>
  /// Splits at the space nearest the middle. A value with none is split where the
  /// middle falls.
  /// </summary>
  private static (string Line1, string Line2) SplitNearMiddle(string value)
  {
    int middle = value.Length / 2;
    int space = -1;
    for (int i = 0; i < value.Length; i++)
    {
      // The strict less-than keeps the earlier space on a tie, so the first line is never the
      // longer one because of a tie.
      if (value[i] == ' ' && (space < 0 || Math.Abs(i - middle) < Math.Abs(space - middle)))
        space = i;
    }

    // The split takes out only the chosen space and trims any neighbouring spaces. With no space,
    // an odd length leaves the extra character on the second line.
    return space < 0
        ? (value[..middle], value[middle..])
        : (value[..space].TrimEnd(), value[(space + 1)..].TrimStart());
  }
}
