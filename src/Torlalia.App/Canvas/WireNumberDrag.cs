using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Rendering.ElementRenderers;

namespace Torlalia.App.Canvas;

/// <summary>
/// A wire number that can be grabbed — the wire it belongs to, its laid-out text and the box a drag grips.
/// </summary>
public readonly record struct WireNumberGrip(ElementId WireId, AttributeText Text, Rect2D Box);

/// <summary>
/// Dragging a wire's number label off its default place.
/// </summary>
public static class WireNumberDrag
{
    /// <summary>An offset this close to zero on both axes snaps back to the default place.</summary>
    private const double SnapBackMm = 0.125;

    /// <summary>
    /// The grip for <paramref name="wire"/>'s number, or <c>null</c> when the wire shows none.
    /// </summary>
    public static WireNumberGrip? On(Wire wire)
    {
        ArgumentNullException.ThrowIfNull(wire);

        if (WireNumberLayout.For(wire) is not { } text)
        {
            return null;
        }

        return new WireNumberGrip(wire.Id, text, LabelDrag.BoxOf(text));
    }

    /// <summary>
    /// The number's offset once <paramref name="snappedDelta"/> is added to the current one — <c>null</c> when
    /// the result is back at the default place.
    /// </summary>
    public static Point2D? OffsetAfter(Wire wire, Point2D snappedDelta)
    {
        ArgumentNullException.ThrowIfNull(wire);

        // A wire with no stored offset starts from zero, so the first drag's delta becomes the
        // whole offset.
        var offset = wire.WireNumberOffset.GetValueOrDefault() + snappedDelta;
        // Both axes must be under 0.125 mm; an offset of (0.1, 0.2) stays, while (0.1, -0.1)
        // clears back to the default place.
        if (Math.Abs(offset.X) < SnapBackMm && Math.Abs(offset.Y) < SnapBackMm)
        {
            return null;
        }

        return offset;
    }
}
