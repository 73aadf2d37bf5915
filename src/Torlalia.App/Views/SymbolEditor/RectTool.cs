using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Draws one unfilled, default-stroke <see cref="RectPrimitive"/>: drag corners
/// to position, release to commit. Esc abandons the in-flight drag.
/// </summary>
public sealed class RectTool : ISymbolEditorTool
{
    /// <summary>True between a captured mouse-down and its matching mouse-up/cancel.</summary>
    private bool _dragging;

    /// <summary>The anchored corner of the in-flight drag, in millimetres. Meaningless while not <see cref="_dragging"/>.</summary>
    private Point2D _start;

    /// <summary>The last snapped cursor position, remembered so <see cref="DrawGhost"/> can still draw a cross with no live button down.</summary>
    private Point2D _cursor;

    /// <inheritdoc />
    public string Name => "Rect";

    /// <inheritdoc />
    public string StatusHint
        => "Drag one corner to the opposite corner. Esc returns to Select.";

    /// <inheritdoc />
    public void OnMouseDown(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // The cursor is seeded from the start so the first ghost has zero size and shows no
        // rectangle until the mouse moves.
        _start = ctx.SnapGraphic(atMm);
        _cursor = _start;
        _dragging = true;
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
    /// <remarks>
    /// A zero-width or zero-height corner pair makes <see cref="Rect2D.FromCorners"/>
    /// a degenerate rectangle, so that release is abandoned with a status hint
    /// rather than committing a zero-area outline.
    /// </remarks>
    public void OnMouseUp(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // A release with no drag in progress is ignored. That covers a drag cancelled with Esc and
        // a press that began outside the canvas.
        if (!_dragging)
        {
            return;
        }

        // The flag is cleared before the size check, so a degenerate release also ends the drag
        // and the next press starts fresh.
        _dragging = false;
        // The corner comes from the release point, not _cursor, so the committed shape matches
        // where the button came up even if no move event arrived.
        Rect2D rect = Rect2D.FromCorners(_start, ctx.SnapGraphic(atMm));
        // Snapping can collapse a short drag to a single grid line. For example, a 0.4 mm drag on
        // a coarser grid snaps both corners to the same x and gives a width of 0.
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            ctx.SetStatus("A rectangle needs width and height — drag to the opposite corner.");
            ctx.Invalidate();
            return;
        }

        ctx.Commit(
            ctx.Draft.AddGraphic(new RectPrimitive(rect, SymbolDrafting.LineWeightMm, LineStyle.Solid, false)),
            "Draw rectangle");
        ctx.SetStatus($"Rectangle {rect.Width:0.###} x {rect.Height:0.###} mm added. {StatusHint}");
        ctx.Invalidate();
    }

    /// <inheritdoc />
    /// <remarks>Abandons the in-flight drag — the matching <see cref="OnMouseUp"/> no-ops while <see cref="_dragging"/> is false.</remarks>
    public void Cancel(ISymbolEditorContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        _dragging = false;
        ctx.Invalidate();
    }

    /// <inheritdoc />
    public void DrawGhost(ISymbolEditorContext ctx, ISchematicRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(renderer);
        double stroke = ctx.PixelsToMm(1.2);
        DraftPainter.DrawCross(renderer, _cursor, ctx.PixelsToMm(4d), stroke, DraftPainter.SelectionColour);
        if (!_dragging)
        {
            return;
        }

        // This applies the same zero-size rule as the commit, so the preview never shows an
        // outline that release would refuse.
        Rect2D preview = Rect2D.FromCorners(_start, _cursor);
        if (preview.Width > 0 && preview.Height > 0)
        {
            renderer.DrawRect(preview, new StrokeSpec(DraftPainter.SelectionColour, stroke, LineStyle.Dashed), fillHex: null);
        }
    }
}
