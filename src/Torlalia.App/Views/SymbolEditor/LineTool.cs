using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Draws one straight <see cref="LinePrimitive"/>: the first click anchors an
/// endpoint, the second commits a line from there to the snapped cursor. Esc
/// returns to <see cref="SelectTool"/>.
/// </summary>
public sealed class LineTool : ISymbolEditorTool
{
    /// <summary>True once the first endpoint is anchored, waiting on the second click.</summary>
    private bool _hasStart;

    /// <summary>The anchored first endpoint, in millimetres. Meaningless while not <see cref="_hasStart"/>.</summary>
    private Point2D _start;

    /// <summary>The last snapped cursor position, remembered so <see cref="DrawGhost"/> always has one.</summary>
    private Point2D _cursor;

    /// <inheritdoc />
    public string Name => "Line";

    /// <inheritdoc />
    public string StatusHint
        => "Click the start, click the end. Esc returns to Select.";

    /// <inheritdoc />
    /// <remarks>
    /// The first click only anchors the start — nothing commits until a
    /// second click gives it an end, so a stray click never adds a degenerate
    /// zero-length line. A click that lands exactly on the anchor too is left
    /// in "waiting for an end" rather than committing that degenerate line.
    /// </remarks>
    public void OnMouseDown(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // Snapping before the comparison below means two clicks a few pixels apart can land on the
        // same grid point, and that case counts as a repeat click on the anchor.
        Point2D snapped = ctx.SnapGraphic(atMm);
        if (!_hasStart)
        {
            _start = snapped;
            _cursor = snapped;
            _hasStart = true;
            ctx.SetStatus($"Line from {_start} — click the end point.");
            ctx.Invalidate();
            return;
        }

        // A repeat click on the anchor leaves _hasStart set and returns without Invalidate, so the
        // tool keeps waiting for a real end and the preview stays as it was.
        if (snapped == _start)
        {
            ctx.SetStatus("A line needs two different points — click somewhere else for the end.");
            return;
        }

        // The stroke width 0.35 and the solid style are fixed here, and every line this tool draws
        // gets them.
        LinePrimitive line = new(_start, snapped, SymbolDrafting.LineWeightMm, LineStyle.Solid);
        ctx.Commit(ctx.Draft.AddGraphic(line), "Draw line");
        // This resets only after Commit, so each line needs two fresh clicks. The next line does
        // not chain from this end point.
        _hasStart = false;
        ctx.SetStatus($"Line to {snapped} added. {StatusHint}");
        ctx.Invalidate();
    }

    /// <inheritdoc />
    public void OnMouseMove(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        _cursor = ctx.SnapGraphic(atMm);
        ctx.Invalidate();
    }

    /// <inheritdoc />
    /// <remarks>No-op: the tool commits on the second <see cref="OnMouseDown"/>, not a drag release.</remarks>
    public void OnMouseUp(ISymbolEditorContext ctx, Point2D atMm) { }

    /// <inheritdoc />
    /// <remarks>
    /// Forgets the anchored start, back to waiting on the first click.
    /// </remarks>
    public void Cancel(ISymbolEditorContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // _start is left stale on purpose. It is overwritten by the next first click before
        // anything reads it.
        _hasStart = false;
        ctx.Invalidate();
    }

    /// <inheritdoc />
    public void DrawGhost(ISymbolEditorContext ctx, ISchematicRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(renderer);
        // The preview sizes are given in screen pixels and converted per draw, so the cross and
        // dash keep the same on-screen size at any zoom.
        double stroke = ctx.PixelsToMm(1.2);
        DraftPainter.DrawCross(renderer, _cursor, ctx.PixelsToMm(4d), stroke, DraftPainter.SelectionColour);
        if (_hasStart)
        {
            renderer.DrawLine(_start, _cursor, new StrokeSpec(DraftPainter.SelectionColour, stroke, LineStyle.Dashed));
        }
    }
}
