/*
 * Lets the user drag out a circle: mouse down fixes a snapped centre, each move tracks a snapped
 * cursor, and mouse up commits a solid, unfilled circle at the standard line weight. The _dragging
 * flag links these calls, so a mouse up with no mouse down before it does nothing, and Cancel
 * clears the flag. DrawGhost always paints a cross at the cursor, and while dragging it adds a
 * dashed preview circle.
 */
using System;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Drags a circle out from its centre to its radius.
/// </summary>
public sealed class CircleTool : ISymbolEditorTool
{
    public string Name => "Circle";

    public string StatusHint => "Drag from the centre out to the radius. Esc returns to Select.";

    public void OnMouseDown(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        _centre = ctx.SnapGraphic(atMm);
        // Starting the cursor on the centre gives the preview a zero radius until the mouse moves,
        // so no ghost circle is drawn yet.
        _cursor = _centre;
        _dragging = true;
        ctx.Invalidate();
    }

    public void OnMouseMove(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        _cursor = ctx.SnapGraphic(atMm);
        ctx.Invalidate();
    }

    public void OnMouseUp(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        if (!_dragging)
        {
            return;
        }

        _dragging = false;
        // The radius comes from the snapped release point, not from _cursor; for example, a centre
        // at (0,0) and a release snapped to (3,4) give 5 mm.
        double radius = _centre.DistanceTo(ctx.SnapGraphic(atMm));
        // A release that snaps back onto the centre gives a radius of 0, so the drag ends and
        // nothing is committed.
        if (radius <= 0)
        {
            ctx.SetStatus("A circle needs a radius — drag away from the centre.");
            ctx.Invalidate();
            return;
        }

        ctx.Commit(
            ctx.Draft.AddGraphic(new CirclePrimitive(_centre, radius, SymbolDrafting.LineWeightMm, LineStyle.Solid, Fill: false)),
            "Draw circle");
        ctx.SetStatus($"Circle r {radius:0.###} mm added. {StatusHint}");
        ctx.Invalidate();
    }

    public void Cancel(ISymbolEditorContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // With the flag cleared, a later mouse up returns early and the ghost circle stops
        // drawing.
        _dragging = false;
        ctx.Invalidate();
    }

    public void DrawGhost(ISymbolEditorContext ctx, ISchematicRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(renderer);
        double weight = ctx.PixelsToMm(1.2);
        DraftPainter.DrawCross(renderer, _cursor, ctx.PixelsToMm(4), weight, DraftPainter.SelectionColour);
        if (!_dragging)
        {
            return;
        }

        // The preview uses the last snapped cursor from OnMouseMove.
        double radius = _centre.DistanceTo(_cursor);
        if (radius > 0)
        {
            renderer.DrawCircle(
                _centre,
                radius,
                new StrokeSpec(DraftPainter.SelectionColour, weight, LineStyle.Dashed),
                fillHex: null);
        }
    }

    private bool _dragging;
    private Point2D _centre;
    private Point2D _cursor;
}
