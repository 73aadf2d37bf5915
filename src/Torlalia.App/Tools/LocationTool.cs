/*
 * A two-click rectangle tool whose only mode flag is _firstCorner. The first mouse-down stores a
 * grid-snapped corner. Moves then track a snapped cursor and redraw a dashed preview between the
 * two points. The second mouse-down builds the same normalised rectangle and refuses it if either
 * side is shorter than one grid step. Otherwise it runs one outline command through the document's
 * undo stack, selects the new element and hands control back to the pointer. Cancel clears the
 * corner and erases the preview.
 */
using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.App.Tools;

// The location-drawing tool. Click the first corner, then the opposite one;
// one AddLocationOutline step draws the boundary named "LOCATION" and selects
// it, so it can be renamed in the properties panel.
public sealed class LocationTool : ITool
{
    public const string DefaultName = "LOCATION";

    /// <summary>
    /// Null means no corner has been clicked yet; OnMouseDown, OnMouseMove and DrawOverlay all
    /// branch on this.
    /// </summary>
    private Point2D? _firstCorner;
    /// <summary>
    /// The last snapped cursor position, read only while a first corner exists.
    /// </summary>
    private Point2D _cursor;

    public string Name => "Draw location";

    public string StatusHint =>
        "Click the first corner of the location boundary, then the opposite corner. Esc cancels.";

    public void OnMouseDown(IToolContext ctx, Point2D atMm, bool shift)
    {
        var grid = ctx.Document.Project.Settings.BaseGridMm;
        var corner = atMm.SnappedTo(grid);

        if (_firstCorner is not { } first)
        {
            // Both corners start equal, so the first preview is a zero-size rectangle until the
            // mouse moves.
            _firstCorner = corner;
            _cursor = corner;
            ctx.SetStatus(
                "Click the opposite corner — the boundary is named in the properties panel.");
            ctx.InvalidateOverlay();
            return;
        }

        var rect = RectBetween(first, corner);
        // If the two clicks share an X, the width is 0 and the outline is refused. The first
        // corner is kept, so the next click is tried against the same corner.
        if (rect.Width < grid || rect.Height < grid)
        {
            ctx.SetStatus(
                "A location boundary needs some area — click a corner further away, or Esc.");
            return;
        }

        var document = ctx.Document;
        var cmd = new AddLocationOutlineCommand(
            document.CurrentPage.Id, rect, DefaultName);
        document.Stack.Execute(cmd);
        document.SetSelection(new[] { cmd.ElementId });

        // The corner is cleared before returning to the pointer, so a reused tool starts again at
        // the first click.
        _firstCorner = null;
        ctx.ReturnToPointer();
        ctx.SetStatus("Location drawn — rename \"LOCATION\" in the properties panel.");
    }

    public void OnMouseMove(IToolContext ctx, Point2D atMm)
    {
        // Before the first click there is no preview, so moves neither store the cursor nor
        // redraw.
        if (_firstCorner is null) return;
        _cursor = atMm.SnappedTo(ctx.Document.Project.Settings.BaseGridMm);
        ctx.InvalidateOverlay();
    }

    public void OnMouseUp(IToolContext ctx, Point2D atMm)
    {
    }

    public void Cancel(IToolContext ctx)
    {
        _firstCorner = null;
        ctx.InvalidateOverlay();
    }

    public void DrawOverlay(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (_firstCorner is not { } first) return;
        renderer.DrawRect(
            RectBetween(first, _cursor),
            new StrokeSpec("#2F5E8D", Torlalia.Rendering.ElementRenderers.LocationOutlineRenderer.WeightMm, LineStyle.Dashed),
            fillHex: null);
    }

    // The commit reorders the corners, so the preview normalises the same
    // way — the rectangle on screen is the one the outline will record.
    private static Rect2D RectBetween(Point2D a, Point2D b) => new(
        Math.Min(a.X, b.X),
        Math.Min(a.Y, b.Y),
        Math.Abs(b.X - a.X),
        Math.Abs(b.Y - a.Y));
}
