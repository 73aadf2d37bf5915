using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.CrossReferences;

/// <summary>One zone of a page's drawing frame grid (§13.2).</summary>
/// <param name="ColumnIndex">Zero-based column, left to right.</param>
/// <param name="RowIndex">Zero-based row, counted from the bottom edge.</param>
/// <param name="Column">The column's zone label (the configured number series, e.g. "1"…"n").</param>
/// <param name="Row">The row's zone letter, e.g. "B".</param>
public readonly record struct GridZone(int ColumnIndex, int RowIndex, string Column, string Row)
{
    /// <summary>The combined grid reference, row then column — "B3".</summary>
    public string Label => Row + Column;
}

/// <summary>
/// Locates a point in the drawing frame — the engine backing of the page header's "Grid reference"
/// field and of every <c>{grid}</c> token in a cross-reference template. The mapping itself lives
/// with the data, on <see cref="SheetLayout.DrawingArea"/>; this is just the placement entry point.
/// </summary>
public static class GridReference
{
    /// <summary>
    /// The zone containing a point. Points outside the drawing area (or the frame outright) clamp to
    /// the nearest zone — a symbol dropped a hair into the border still resolves somewhere sensible.
    /// </summary>
    public static GridZone ZoneOf(Page page, Point2D at)
    {
        ArgumentNullException.ThrowIfNull(page);

        var drawing = SheetLayout.DrawingArea(page);
        var grid = page.GridRef;

        // A grid configured with zero or negative columns or rows still maps every point, to a
        // single band, and the label lookup never sees an index below zero.
        var columns = Math.Max(1, grid.Columns);
        var rows = Math.Max(1, grid.Rows);

        // Offsets are taken from the drawing area's origin, so with a 400-wide area in 8 columns
        // an X 130 past the left edge gives floor(130 / 400 * 8) = 2, the third column.
        var columnIndex = Divide(at.X - drawing.X, drawing.Width, columns);
        // Rows count from the drawing area's Y origin, which matches row zero being the bottom
        // edge only where Y grows upward.
        var rowIndex = Divide(at.Y - drawing.Y, drawing.Height, rows);

        return new GridZone(columnIndex, rowIndex, grid.ColumnLabel(columnIndex), grid.RowLabel(rowIndex));
    }

    /// <summary>The zone of a placed symbol — by its <see cref="SymbolInstance.Placement"/> origin, the
    /// same point glyphs, slots and labels all sit from.</summary>
    public static GridZone ZoneOf(Page page, SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(instance);
        return ZoneOf(page, instance.Placement.At);
    }

    /// <summary>Buckets a coordinate offset into one of <paramref name="divisions"/> bands of
    /// <paramref name="extent"/>, clamped into range. <c>floor</c> (not <c>(int)Math.Floor</c> alone)
    /// because an exact edge hit must land in the band it opens; NaN — a coordinate corrupt enough to
    /// defeat the clamp — still falls to band zero rather than escaping as an exception.</summary>
    private static int Divide(double offset, double extent, int divisions)
    {
        // A zero extent makes this infinite or NaN; the clamp takes the infinite case and the NaN
        // check below takes the rest.
        var index = Math.Floor(offset / extent * divisions);
        // The clamp runs on the double before the cast, so an offset far outside the frame cannot
        // overflow the int conversion.
        return double.IsNaN(index) ? 0 : (int)Math.Clamp(index, 0, divisions - 1);
    }
}
