using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.Rendering.Sheet;

/// <summary>A sheet design: the papers it suits, the title block width, row height and rows,
/// and the grid reference and revision table presentation. The stock designs are
/// <see cref="SheetTemplates.A3AndLarger"/> and <see cref="SheetTemplates.A4"/>.</summary>
public sealed record SheetTemplate(
    IReadOnlyList<PageSize> Papers,
    double TitleBlockWidthMm,
    double TitleBlockRowHeightMm,
    IReadOnlyList<TitleBlockRow> TitleRows,
    GridRefSpec GridRef,
    RevisionTableSpec RevisionTable)
{
    /// <summary>Total block height: the uniform row height times the row count.</summary>
    public double TitleBlockHeightMm => TitleBlockRowHeightMm * TitleRows.Count;

    /// <summary>The block's rectangle, in the bottom-right corner of the drawing area.</summary>
    public Rect2D TitleBlock(Page page)
    {
        // The origin is the block's top-left corner, so the block shares the drawing area's right
        // and bottom edges.
        var area = SheetLayout.DrawingArea(page);
        return new Rect2D(
            area.Right - TitleBlockWidthMm,
            area.Bottom - TitleBlockHeightMm,
            TitleBlockWidthMm,
            TitleBlockHeightMm);
    }

    /// <summary>The revision table's rectangle for <paramref name="rowCount"/> rows: the
    /// table's fixed width, left-aligned with the title block and sitting directly on top
    /// of it, each row 5.5 mm high.</summary>
    public Rect2D RevisionTableRect(Page page, int rowCount)
    {
        var block = TitleBlock(page);
        // Zero rows gives a zero-height rectangle at the block's top edge; a negative count would
        // give a negative height.
        var height = rowCount * RevisionTableSpec.RowHeightMm;
        // Y is the block's top minus the table height, so the table's bottom edge meets the
        // block's top edge.
        return new Rect2D(block.X, block.Y - height, RevisionTable.WidthMm, height);
    }

    /// <summary>True when the page's size is one this template lists AND the block fits
    /// inside the page's drawing area.</summary>
    public bool Suits(Page page)
    {
        // Both the paper list and the fit test must pass; a listed size whose drawing area is too
        // small is still refused.
        ArgumentNullException.ThrowIfNull(page);
        return Papers.Contains(page.Size) && FitsOn(page);
    }

    /// <summary>The fit test alone: the block is no wider and no taller than the page's
    /// drawing area.</summary>
    public bool FitsOn(Page page)
    {
        var area = SheetLayout.DrawingArea(page);
        return TitleBlockWidthMm <= area.Width && TitleBlockHeightMm <= area.Height;
    }

    /// <summary>The interior divider runs of the block's table: per boundary x-position,
    /// the maximal run of rows that span it, rows indexed from the top of the block
    /// downwards (row 0 first).</summary>
    public IReadOnlyList<TitleBlockDivider> CellDividers()
    {
        // One boundary set per row, in row order, so a set's index is the row index the dividers
        // use.
        var boundaries = TitleRows
            .Select(BoundariesOf)
            .ToList();
        var dividers = new List<TitleBlockDivider>();
        // Boundaries are compared as exact doubles, so widths that sum to nearly the same x in two
        // rows give two separate dividers.
        var xs = boundaries.SelectMany(row => row).Distinct().Order();
        foreach (var x in xs)
        {
            var row = 0;
            while (row < boundaries.Count)
            {
                // A row without this x breaks the run; the scan continues below it, so one x can
                // yield several dividers.
                if (!boundaries[row].Contains(x))
                {
                    row++;
                    continue;
                }

                var first = row;
                while (row < boundaries.Count && boundaries[row].Contains(x))
                {
                    row++;
                }

                // The inner loop stops one past the run, hence row - 1 as the last row. Example: x
                // = 110 in rows 0 to 2 of the A3 design gives one divider from row 0 to row 2.
                dividers.Add(new TitleBlockDivider(x, first, row - 1));
            }
        }

        return dividers;
    }

    /// <summary>A row's interior boundary positions as offsets from the block's left edge.</summary>
    private static HashSet<double> BoundariesOf(TitleBlockRow row)
    {
        var boundaries = new HashSet<double>();
        var x = 0.0;
        // The last cell's right edge is the block's outer edge, so it is not an interior boundary;
        // a single-cell row has none.
        for (var i = 0; i < row.Cells.Count - 1; i++)
        {
            x += row.Cells[i].WidthMm;
            boundaries.Add(x);
        }

        return boundaries;
    }
}
