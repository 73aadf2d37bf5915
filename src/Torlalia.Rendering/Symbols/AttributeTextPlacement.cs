using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.Symbols;

/// <summary>The placement rule for a slot's attribute text under symbol transforms: where the
/// transformed slot position lies outside the transformed outer bounds, the text anchors outward
/// on that side; otherwise it keeps its authored anchor.</summary>
public static class AttributeTextPlacement
{
    public static TextAnchor AnchorFor(Point2D transformedSlot, Rect2D transformedBounds, TextAnchor authored)
    {
        // Checks run in this order, so a slot past a corner, say right and below, takes the
        // horizontal anchor MiddleLeft.
        if (transformedSlot.X > transformedBounds.Right)
            return TextAnchor.MiddleLeft;
        if (transformedSlot.X < transformedBounds.X)
            return TextAnchor.MiddleRight;
        // Y grows down the page: text below the symbol hangs from its slot, text above sits on it.
        if (transformedSlot.Y > transformedBounds.Bottom)
            return TextAnchor.TopCentre;
        if (transformedSlot.Y < transformedBounds.Y)
            return TextAnchor.BottomCentre;
        // Comparisons are strict, so a slot inside or exactly on an edge keeps its authored
        // anchor.
        return authored;
    }
}
