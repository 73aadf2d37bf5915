using System;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Places a print-time text anchor.
/// </summary>
/// <remarks>
/// <para>
/// An anchor is where one of the print-time texts sits. Unlike an artwork <see cref="TextPrimitive"/>, it fixes
/// only a point, and the text it carries can change afterwards.
/// </para>
/// <para>
/// Each key can be placed once per symbol. Clicking the canvas places the chosen key's anchor at the snapped point,
/// with the text height that key starts at.
/// </para>
/// </remarks>
public sealed class AnchorTool : ISymbolEditorTool
{
    public string Name => "Anchor";

    public string StatusHint => "Pick a key, then click where its text should sit. Esc returns to Select.";

    public void OnMouseDown(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        string key = ctx.AnchorKey;
        // Each key is placed once per symbol, so a second click on a placed key only explains
        // itself and changes nothing; the existing anchor is moved by dragging in Select.
        if (ctx.Draft.HasSlot(key))
        {
            ctx.SetStatus($"This symbol already has a {key} anchor — select and drag it, or pick another key.");
            return;
        }

        Point2D at = ctx.SnapGraphic(atMm);
        // The height comes from the key rather than from any field, so every anchor of a given key
        // starts at the same text height.
        double height = SymbolDrafting.HeightForKey(key);
        ctx.Commit(
            ctx.Draft.AddSlot(new AttributeSlot(key, at, height, TextAnchor.LeftBaseline)),
            $"Place {key} anchor");
        ctx.SetStatus($"{key} anchor placed at {at}, {height} mm text. {StatusHint}");
        ctx.Invalidate();
    }

    public void OnMouseMove(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // The ghost follows the snapped point, not the raw mouse, so the preview sits exactly
        // where a click would place the anchor.
        _cursor = ctx.SnapGraphic(atMm);
        ctx.Invalidate();
    }

    public void OnMouseUp(ISymbolEditorContext ctx, Point2D atMm)
    {
    }

    public void Cancel(ISymbolEditorContext ctx)
    {
    }

    public void DrawGhost(ISymbolEditorContext ctx, ISchematicRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(renderer);
        DraftPainter.DrawAnchor(
            renderer,
            _cursor,
            ctx.AnchorKey,
            ctx.PixelsToMm(3),
            ctx.PixelsToMm(10),
            ctx.PixelsToMm(1.2),
            DraftPainter.AnchorColour);
    }

    private Point2D _cursor;
}
