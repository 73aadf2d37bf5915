using System;
using System.Windows.Controls;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;
using Torlalia.App.Rendering;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Place a <c>text</c> primitive: one click puts the artwork down with its point on the snapped
/// cursor, horizontally centred on its baseline (§8), and it is selected at once so the strip can
/// name the words and set the height (§17.3).
/// </summary>
public sealed class TextTool : ISymbolEditorTool
{
    /// <summary>What the text holds until the inspector's text box gives it its words.</summary>
    public const string Placeholder = "Text";

    /// <summary>
    /// This stays at the default point until the first mouse move, so the ghost draws there until
    /// then.
    /// </summary>
    private Point2D _cursor;

    public string Name => "Text";
    public string StatusHint => "Click where the letter goes — the point is its centre and its baseline (§8). Type the text and set its height in the Selection strip. Esc returns to Select.";

    public void OnMouseDown(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        var at = ctx.SnapGraphic(atMm);
        // Every placement starts as the placeholder at 3.5 mm, the artwork letter height. The
        // inspector then supplies the real words and height.
        var draft = ctx.Draft.AddGraphic(new TextPrimitive(at, Placeholder, SymbolDrafting.ArtworkTextHeightMm));
        ctx.Commit(draft, "Place text");
        // The new text is selected by the last graphic index, the position just added, so the
        // inspector opens on its text fields straight away.
        ctx.Select(new DraftItem(DraftItemKind.Graphic, draft.Graphics.Count - 1));
        ctx.SetStatus($"Text placed at {at}. Artwork text does not rotate or mirror with the symbol — it is only translated, so a letter that sits right at 0° can end up beside or across the body at 90°. §17.5 keeps artwork text to rotation-symmetric bodies centred on the origin (a motor circle, a lamp); on any other body, say it geometrically or put it in an attribute slot.");
        ctx.Invalidate();
    }

    public void OnMouseMove(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // Both the ghost and the placement snap with SnapGraphic, so the ghost shows exactly where
        // a click will put the text.
        _cursor = ctx.SnapGraphic(atMm);
        ctx.Invalidate();
    }

    /// <summary>
    /// Placement happens entirely on mouse down, so mouse up and cancel have nothing to finish or
    /// undo.
    /// </summary>
    public void OnMouseUp(ISymbolEditorContext ctx, Point2D atMm) { }
    public void Cancel(ISymbolEditorContext ctx) { }

    /// <summary>Just where the letter will sit, until it has been placed.</summary>
    public void DrawGhost(ISymbolEditorContext ctx, ISchematicRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(renderer);
        DraftPainter.DrawCross(renderer, _cursor, ctx.PixelsToMm(4), ctx.PixelsToMm(1.2), DraftPainter.SelectionColour);
        // The ghost reuses the placed primitive's placeholder and height, so its preview matches
        // what a click produces.
        DraftPainter.DrawPrimitive(new TextPrimitive(_cursor, Placeholder, SymbolDrafting.ArtworkTextHeightMm),
            new Torlalia.Rendering.StrokeSpec(DraftPainter.SelectionColour, 0, Torlalia.Core.Symbols.LineStyle.Solid), renderer);
    }
}
