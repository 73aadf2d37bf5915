using Torlalia.App.Canvas;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Symbols;
using Torlalia.Rendering.ElementRenderers;
using Torlalia.Rendering.Symbols;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Geometry questions the symbol editor asks of a <see cref="SymbolDraft"/>: what is under the pointer,
/// how far an item reaches, and where its box sits.
/// </summary>
public static class DraftGeometry
{
    /// <summary>The item under the pointer. Pins are tested before slots, and slots before artwork.</summary>
    public static DraftItem? Pick(SymbolDraft draft, Point2D atMm, double tolMm)
    {
        ArgumentNullException.ThrowIfNull(draft);

        // Order sets precedence: a pin sitting on a slot or on artwork wins the pick, so the point
        // markers stay reachable where shapes overlap them.
        if (Nearest(draft.Pins.Select(p => p.At), atMm, tolMm) is int pin)
            return new DraftItem(DraftItemKind.Pin, pin);

        if (Nearest(draft.Slots.Select(s => s.At), atMm, tolMm) is int slot)
            return new DraftItem(DraftItemKind.Slot, slot);

        if (PrimitiveHitTester.HitTest(draft.Graphics, atMm, tolMm) is int graphic)
            return new DraftItem(DraftItemKind.Graphic, graphic);

        return null;
    }

    /// <summary>Which point lies within tolerance, nearest first.</summary>
    private static int? Nearest(IEnumerable<Point2D> points, Point2D atMm, double tolMm)
    {
        int? best = null;
        var bestDist = double.PositiveInfinity;
        var index = 0;

        foreach (var point in points)
        {
            var distance = point.DistanceTo(atMm);
            // Using <= rather than < lets a later point at an equal distance win, so among
            // coincident points the last in the list is picked.
            if (distance <= tolMm && distance <= bestDist)
            {
                bestDist = distance;
                best = index;
            }
            index++;
        }

        return best;
    }

    /// <summary>The box an item occupies, or <c>null</c> if it occupies none. Pins and slots are points, so a point
    /// is all they have.</summary>
    public static Rect2D? ExtentOf(SymbolDraft draft, DraftItem item)
    {
        ArgumentNullException.ThrowIfNull(draft);

        switch (item.Kind)
        {
            case DraftItemKind.Graphic when InRange(item.Index, draft.Graphics.Count):
                // Bounds come from the shared symbol measure with no pins, so a shape's box
                // matches how the whole symbol is measured.
                return SymbolBounds.BoundsOf(new[] { draft.Graphics[item.Index] }, Array.Empty<Pin>());

            case DraftItemKind.Pin when InRange(item.Index, draft.Pins.Count):
                return AtPoint(draft.Pins[item.Index].At);

            case DraftItemKind.Slot when InRange(item.Index, draft.Slots.Count):
                return AtPoint(draft.Slots[item.Index].At);

            default:
                return null;
        }
    }

    /// <summary>What an item is called in the tree — its kind and, for artwork, which shape it is.</summary>
    public static string Describe(SymbolDraft draft, DraftItem item)
    {
        ArgumentNullException.ThrowIfNull(draft);

        return item.Kind switch
        {
            DraftItemKind.Graphic when InRange(item.Index, draft.Graphics.Count) => NameOf(draft.Graphics[item.Index]),
            DraftItemKind.Pin when InRange(item.Index, draft.Pins.Count) => $"pin {draft.Pins[item.Index].Id}",
            DraftItemKind.Slot when InRange(item.Index, draft.Slots.Count) => $"{draft.Slots[item.Index].Key} anchor",
            _ => "item"
        };
    }

    private static string NameOf(GraphicPrimitive primitive) => primitive switch
    {
        LinePrimitive => "line",
        RectPrimitive => "rectangle",
        CirclePrimitive => "circle",
        ArcPrimitive => "arc",
        PolylinePrimitive => "polyline",
        TextPrimitive text => $"text '{text.Text}'",
        _ => "primitive"
    };

    /// <summary>
    /// The draft with one item moved by a delta. Artwork and slots move by the delta snapped to 1.25 mm;
    /// a pin lands on the 2.5 mm grid.
    /// </summary>
    public static SymbolDraft Move(SymbolDraft draft, DraftItem item, Point2D deltaMm)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // Artwork and slots move by the snapped delta, so they keep their offset from the grid; a
        // 1.3 mm drag moves them 1.25 mm.
        var step = deltaMm.SnappedTo(SymbolDrafting.GraphicsGridMm);

        switch (item.Kind)
        {
            case DraftItemKind.Graphic when InRange(item.Index, draft.Graphics.Count):
                // Returning the same instance when nothing moves keeps the draft reference
                // unchanged, which the history's reference check relies on.
                return step == Point2D.Origin ? draft : draft.ReplaceGraphic(item.Index, Translate(draft.Graphics[item.Index], step));

            case DraftItemKind.Pin when InRange(item.Index, draft.Pins.Count):
                var pin = draft.Pins[item.Index];
                // Unlike artwork, the pin's final position is snapped, not the delta, so an
                // off-grid pin jumps onto the 2.5 mm grid on its first move.
                var at  = (pin.At + deltaMm).SnappedTo(SymbolDrafting.BaseGridMm);

                // A drag too small to leave the current grid point hands back the draft itself
                // rather than a copy.
                return at == pin.At ? draft : draft.ReplacePin(item.Index, pin with { At = at });

            case DraftItemKind.Slot when InRange(item.Index, draft.Slots.Count):
                var slot = draft.Slots[item.Index];
                return step == Point2D.Origin ? draft : draft.ReplaceSlot(item.Index, slot with { At = slot.At + step });

            default:
                return draft;
        }
    }

    /// <summary>The rectangle a pin's label occupies, at its stored position — <see cref="DraftPainter.PinLabelAt"/>
    /// for the placement.</summary>
    public static Rect2D PinLabelBox(Pin pin)
    {
        ArgumentNullException.ThrowIfNull(pin);

        var at   = DraftPainter.PinLabelAt(pin);
        // The 2.5 height must match what the painter draws with, or the hit box and the drawn
        // label disagree.
        var text = new AttributeText(pin.Id, at.At, at.Anchor, SymbolDrafting.PinLabelHeightMm, pin.Label);
        return LabelDrag.BoxOf(text);
    }

    /// <summary>Whether the pointer is on the pin's label.</summary>
    public static bool HitsPinLabel(Pin pin, Point2D atMm, double tolMm)
    {
        ArgumentNullException.ThrowIfNull(pin);
        // A pin with no label has nothing to hit, so the box is never consulted for it.
        return !string.IsNullOrEmpty(pin.Label) && PinLabelBox(pin).Inflate(tolMm).Contains(atMm);
    }

    /// <summary>Nudges pin <paramref name="index"/>'s label by a delta snapped to 0.25 mm.</summary>
    public static SymbolDraft NudgePinLabel(SymbolDraft draft, int index, Point2D deltaMm)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (!InRange(index, draft.Pins.Count))
            return draft;

        // Nudges use a finer 0.25 mm step than moves; a delta under half a step rounds to nothing
        // and leaves the draft as it was.
        var step = deltaMm.SnappedTo(SymbolDrafting.LabelNudgeSnapMm);
        if (step == Point2D.Origin)
            return draft;

        var pin = draft.Pins[index];
        return draft.ReplacePin(index, pin with
        {
            LabelDx = pin.LabelDx + step.X,
            LabelDy = pin.LabelDy + step.Y
        });
    }

    /// <summary>Removes the item, whatever the kind.</summary>
    public static SymbolDraft Delete(SymbolDraft draft, DraftItem item)
    {
        ArgumentNullException.ThrowIfNull(draft);

        return item.Kind switch
        {
            DraftItemKind.Graphic when InRange(item.Index, draft.Graphics.Count) => draft.RemoveGraphic(item.Index),
            DraftItemKind.Pin when InRange(item.Index, draft.Pins.Count)         => draft.RemovePin(item.Index),
            DraftItemKind.Slot when InRange(item.Index, draft.Slots.Count)       => draft.RemoveSlot(item.Index),
            _ => draft
        };
    }

    /// <summary>Moves a whole primitive by a delta.</summary>
    public static GraphicPrimitive Translate(GraphicPrimitive primitive, Point2D deltaMm)
    {
        ArgumentNullException.ThrowIfNull(primitive);

        return primitive switch
        {
            LinePrimitive l     => l with { A = l.A + deltaMm, B = l.B + deltaMm },
            RectPrimitive r     => r with { Rect = r.Rect with { X = r.Rect.X + deltaMm.X, Y = r.Rect.Y + deltaMm.Y } },
            CirclePrimitive c   => c with { Centre = c.Centre + deltaMm },
            ArcPrimitive a      => a with { Centre = a.Centre + deltaMm },
            PolylinePrimitive p => p with { Points = p.Points.Select(point => point + deltaMm).ToList() },
            TextPrimitive t     => t with { At = t.At + deltaMm },
            _                   => primitive
        };
    }

    /// <summary>The extent the view fits to: the artwork and pins, widened by every slot's point.</summary>
    public static Rect2D? ViewExtent(SymbolDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);

        var extent = SymbolBounds.BoundsOf(draft.Graphics, draft.Pins);
        foreach (var slot in draft.Slots)
            extent = extent is Rect2D box ? box.Union(AtPoint(slot.At)) : AtPoint(slot.At);

        return extent;
    }

    private static Rect2D AtPoint(Point2D at) => new(at.X, at.Y, 0, 0);

    /// <summary>
    /// Every indexed access is guarded by this, so a stale index after a deletion yields null,
    /// "item" or an unchanged draft instead of throwing.
    /// </summary>
    private static bool InRange(int index, int count) => index >= 0 && index < count;
}
