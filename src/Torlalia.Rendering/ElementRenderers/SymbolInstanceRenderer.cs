using System;
using System.Linq;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering.Symbols;

namespace Torlalia.Rendering.ElementRenderers;

/// <summary>
/// Renders a <see cref="SymbolInstance"/>: each of its graphic primitives carried into sheet coordinates by the
/// instance's <see cref="Placement"/>, each attribute text at its placed anchor, and a contact's mirror rows
/// beneath it. If its definition is not in the resolver — an unresolved reference, a plain document opened without
/// a shape library — it draws the missing placeholder.
/// </summary>
public sealed class SymbolInstanceRenderer : ElementRenderer<SymbolInstance>
{
    /// <summary>The attribute key carrying an instance's tag.</summary>
    public const string TagKey = "Tag";

    /// <summary>The attribute key carrying an instance's cross-reference string.</summary>
    public const string XRefKey = "XRef";

    /// <summary>The attribute key carrying an instance's address.</summary>
    public const string AddressKey = "Address";

    /// <summary>The attribute key carrying an instance's description line.</summary>
    public const string DescriptionKey = "Description";

    /// <summary>The key of the pin-labels slot: naming it in an instance's hidden labels hides all its pin
    /// labels.</summary>
    public const string PinLabelsKey = "Pins";

    /// <summary>The prefix of a per-pin label override's key: the full key is this plus the pin's id.</summary>
    public const string PinKeyPrefix = "Pin:";

    /// <summary>The pin label's height in mm.</summary>
    public const double PinLabelHeightMm = 2.5;

    /// <summary>The gap in mm between a pin's stub end and its label.</summary>
    public const double PinLabelGapMm = 1;

    /// <summary>The inset in mm of a pin's label along the stub's line.</summary>
    public const double PinLabelInsetMm = 0.5;

    /// <summary>The height in mm of the cross-reference fallback text.</summary>
    public const double XRefFallbackHeightMm = 2.5;

    /// <summary>The offset in mm of the cross-reference fallback text.</summary>
    public const double XRefFallbackOffsetMm = 2;

    /// <summary>The line weight in mm of a mirror row's strike.</summary>
    public const double MirrorStrikeWeightMm = 0.25;

    /// <summary>The height in mm of a mirror row's text.</summary>
    public const double MirrorTextHeightMm = 1.8;

    /// <summary>The clearance in mm between the symbol's bounds and the first mirror row.</summary>
    public const double MirrorTopGapMm = 2;

    /// <summary>The distance in mm between successive mirror rows.</summary>
    public const double MirrorRowPitchMm = 2.5;

    /// <summary>The gap in mm between the two columns of a mirror row: symmetric about the symbol's vertical
    /// centre line.</summary>
    public const double MirrorColumnGapMm = 1;

    /// <summary>The strike's full length in mm, across the empty right column.</summary>
    public const double MirrorStrikeLengthMm = 3;

    /// <summary>The placeholder square's side in mm.</summary>
    public const double PlaceholderSizeMm = 10;

    /// <summary>The height in mm of the shape name under the placeholder square.</summary>
    public const double PlaceholderTextHeightMm = 1.8;

    /// <summary>The gap in mm between the square and the shape name below it.</summary>
    public const double PlaceholderTextGapMm = 1;

    /// <summary>The placeholder square's line weight in mm.</summary>
    public const double PlaceholderWeightMm = 0.35;

    /// <summary>Symbol categories that never show pin labels.</summary>
    private static readonly string[] NoPinLabelCategories =
    {
        "Terminals, wiring, connections",
        "Plugs and sockets",
        "Earth and annotation",
    };

    /// <summary>The label override key for the pin <paramref name="pinId"/>.</summary>
    public static string PinKey(string pinId) => PinKeyPrefix + pinId;

    /// <summary>True if <paramref name="key"/> names a pin-label override rather than the group.</summary>
    public static bool IsPinKey(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        // The match is ordinal, so "pin:1" is not a pin key.
        return key.StartsWith(PinKeyPrefix, StringComparison.Ordinal);
    }

    protected override void Render(SymbolInstance element, RenderContext context, ISchematicRenderer renderer)
    {
        // With no definition, only the placeholder is drawn: no attribute texts and no mirror
        // rows.
        var definition = context.ResolveSymbol(element.SymbolDefId);
        if (definition is null)
        {
            DrawMissingPlaceholder(element, renderer);
            return;
        }
        foreach (var primitive in definition.Graphics)
        {
            // Every primitive is carried into sheet coordinates before drawing. Definition
            // coordinates never reach the renderer.
            DrawPrimitive(PlacedSymbol.Transform(primitive, element.Placement), renderer);
        }
        // One layout helper (AttributeTextLayout) resolves every attribute-text slot, shared with the hit tester
        // so the clickable area is exact.
        var bounds = PlacedSymbol.Bounds(definition.Bounds, element.Placement);
        // The texts are drawn after the graphics so they sit on top of them.
        foreach (var item in AttributeTextLayout.For(element, definition, context))
        {
            renderer.DrawText(item.Text, item.At, new TextSpec(item.HeightMm, item.Anchor, RenderInk.Ink, Bold: false));
        }
        // The mirror rows use the placed bounds, so they follow the symbol's rotation and
        // position.
        DrawContactMirror(element, context, bounds, renderer);
    }

    /// <summary>
    /// Whether <paramref name="definition"/> on <paramref name="element"/> shows pin labels: the definition holds
    /// them at all, and the group key, <c>Pins</c>, is not in the instance's hidden labels.
    /// </summary>
    public static bool ShowsPinLabels(SymbolDefinition definition, SymbolInstance element)
    {
        ArgumentNullException.ThrowIfNull(definition);
        ArgumentNullException.ThrowIfNull(element);
        // Naming the group key hides every pin label at once, whatever per-pin entries exist.
        return HasPinLabels(definition) && !element.HiddenLabels.Contains(PinLabelsKey);
    }

    /// <summary>
    /// Whether <paramref name="definition"/> holds pin labels at all: its category is not one that never shows
    /// them, and at least one of its pins carries label text.
    /// </summary>
    public static bool HasPinLabels(SymbolDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);
        // Category names must match exactly, including case.
        if (NoPinLabelCategories.Contains(definition.Category, StringComparer.Ordinal))
        {
            return false;
        }
        // Whitespace-only labels do not count. A definition with no pins has no pin labels.
        return definition.Pins.Any(pin => !string.IsNullOrWhiteSpace(pin.Label));
    }

    private static void DrawPrimitive(GraphicPrimitive primitive, ISchematicRenderer renderer)
    {
        var stroke = new StrokeSpec(RenderInk.Ink, primitive.WeightMm, primitive.StyleOf());
        // Only filled primitives get a fill; the rest pass null.
        string? fill = primitive.IsFilled() ? RenderInk.Ink : null;
        // A primitive type not listed here draws nothing.
        switch (primitive)
        {
            case LinePrimitive line:
                renderer.DrawLine(line.A, line.B, stroke);
                break;
            case RectPrimitive rect:
                renderer.DrawRect(rect.Rect, stroke, fill);
                break;
            case CirclePrimitive circle:
                renderer.DrawCircle(circle.Centre, circle.Radius, stroke, fill);
                break;
            case ArcPrimitive arc:
                renderer.DrawArc(arc.Centre, arc.Radius, arc.StartDeg, arc.SweepDeg, stroke, fill);
                break;
            case PolylinePrimitive polyline:
                // A polyline with fewer than two points is skipped, since it has no segment to
                // draw.
                if (polyline.Points.Count >= 2)
                {
                    renderer.DrawPolyline(polyline.Points, stroke, fill);
                }
                break;
            case TextPrimitive text:
                // A text primitive is always centred on its point, whatever its placement's
                // rotation.
                renderer.DrawText(text.Text, text.At, new TextSpec(text.HeightMm, TextAnchor.TopCentre, RenderInk.Ink, Bold: false));
                break;
        }
    }

    /// <summary>
    /// The contact's mirror rows beneath its bounds: each row's slot label ends left of the centre line and its
    /// reference starts right of it; a row with no reference is struck through at
    /// <see cref="MirrorStrikeWeightMm"/> instead. Where the source gives no rows, nothing is drawn.
    /// </summary>
    private static void DrawContactMirror(
        SymbolInstance element, RenderContext context, Rect2D transformedBounds, ISchematicRenderer renderer)
    {
        // A null source, a null return or an empty list draws nothing.
        var mirror = context.CrossReferences?.MirrorFor(element);
        if (mirror is null || mirror.Count == 0)
        {
            return;
        }
        // Two columns, symmetric about the symbol's vertical centre line.
        var leftX = transformedBounds.Centre.X - MirrorColumnGapMm / 2;
        var rightX = transformedBounds.Centre.X + MirrorColumnGapMm / 2;
        // This is the first row's baseline. If the bottom is at 40, the rows' baselines fall at
        // 43.8, 46.3 and 48.8.
        double y = transformedBounds.Bottom + MirrorTopGapMm + MirrorTextHeightMm;
        foreach (var row in mirror)
        {
            // An empty slot label leaves the left column blank, but the row still draws its right
            // column and takes its pitch.
            if (!string.IsNullOrEmpty(row.SlotLabel))
            {
                renderer.DrawText(row.SlotLabel, new Point2D(leftX, y), new TextSpec(
                    MirrorTextHeightMm, TextAnchor.RightBaseline, RenderInk.Ink, Bold: false));
            }
            if (string.IsNullOrEmpty(row.Reference))
            {
                // The strike is placed at the text's mid-height, so it reads as a dash in the
                // reference column.
                double centreY = y - MirrorTextHeightMm / 2;
                renderer.DrawLine(
                    new Point2D(rightX, centreY),
                    new Point2D(rightX + MirrorStrikeLengthMm, centreY),
                    new StrokeSpec(RenderInk.Ink, MirrorStrikeWeightMm, LineStyle.Solid));
            }
            else
            {
                renderer.DrawText(row.Reference, new Point2D(rightX, y), new TextSpec(
                    MirrorTextHeightMm, TextAnchor.LeftBaseline, RenderInk.Ink, Bold: false));
            }
            y += MirrorRowPitchMm;
        }
    }

    private static void DrawMissingPlaceholder(SymbolInstance element, ISchematicRenderer renderer)
    {
        // The square is centred on the placement point and ignores rotation and mirror. At (50,50)
        // it spans 45..55 and the name's baseline is at 57.8.
        const double half = PlaceholderSizeMm / 2;
        var at = element.Placement.At;
        var bounds = new Rect2D(at.X - half, at.Y - half, PlaceholderSizeMm, PlaceholderSizeMm);
        var stroke = new StrokeSpec(RenderInk.Missing, PlaceholderWeightMm, LineStyle.Solid);
        renderer.DrawRect(bounds, stroke, fillHex: null);
        renderer.DrawText(
            element.SymbolDefId.Value,
            new Point2D(bounds.Centre.X, bounds.Bottom + PlaceholderTextGapMm + PlaceholderTextHeightMm),
            new TextSpec(PlaceholderTextHeightMm, TextAnchor.TopCentre, RenderInk.Missing, Bold: false));
    }
}
