using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.Symbols;

/// <summary>The spot reserved for a pin's name in a placed symbol.</summary>
/// <param name="At">The point the label is anchored to.</param>
/// <param name="Anchor">
/// Where <see cref="At"/> falls against the text: <see cref="TextAnchor.LeftBaseline"/> starts the
/// label at <c>At</c>, <see cref="TextAnchor.CentreBaseline"/> centres it on <c>At</c>,
/// <see cref="TextAnchor.RightBaseline"/> ends it at <c>At</c>.
/// </param>
public readonly record struct PinLabelSpot(Point2D At, TextAnchor Anchor);

/// <summary>
/// Where a pin's name goes, following the pin's direction through the instance's rotation and
/// mirroring, and shifted by the pin's own label offset.
/// </summary>
public static class PinLabelPlacement
{
    /// <summary>
    /// The landing spot of a pin's name: just past the pin's attachment point along its placed
    /// direction, then shifted by <see cref="Nudge"/>.
    /// </summary>
    public static PinLabelSpot For(
        Torlalia.Core.Symbols.Pin pin, Placement placement, double heightMm, double clearanceMm)
    {
        ArgumentNullException.ThrowIfNull(pin);
        // The label follows the placed direction, not the library one, so a rotated or mirrored
        // pin keeps its name on the outer side.
        PinDirection outward = PlacedSymbol.Transform(pin.Direction, placement);
        var shoulder = Nudge(pin, placement);
        // House works on the placed attachment point; the shoulder is added afterwards so the
        // pin's own offset is not pushed by the clearance.
        var planned = House(placement.Apply(pin.At), outward, heightMm, clearanceMm);
        // Only the point is shifted; the anchor chosen by House is kept.
        return new PinLabelSpot(planned.At + shoulder, planned.Anchor);
    }

    /// <summary>
    /// The spot of a pin's name beside its attachment point, offset by <paramref name="gapMm"/>
    /// and <paramref name="insetMm"/> according to the pin's placed direction, then shifted by
    /// <see cref="Nudge"/>.
    /// </summary>
    public static PinLabelSpot Beside(
        Torlalia.Core.Symbols.Pin pin, Placement placement, double heightMm, double gapMm, double insetMm)
    {
        ArgumentNullException.ThrowIfNull(pin);

        var shoulder = Nudge(pin, placement);
        var at = placement.Apply(pin.At);
        // Y grows downward here (Up is (0, -1)), so Up adds the text height to sit the label's
        // baseline below the point. An unrecognised direction falls to the Right case.
        var spot = PlacedSymbol.Transform(pin.Direction, placement) switch
        {
            PinDirection.Up => new PinLabelSpot(
                new Point2D(at.X - gapMm, at.Y + insetMm + heightMm), TextAnchor.RightBaseline),
            PinDirection.Down => new PinLabelSpot(
                new Point2D(at.X - gapMm, at.Y - insetMm), TextAnchor.RightBaseline),
            PinDirection.Left => new PinLabelSpot(
                new Point2D(at.X + insetMm, at.Y - gapMm), TextAnchor.LeftBaseline),
            _ => new PinLabelSpot(new Point2D(at.X - insetMm, at.Y - gapMm), TextAnchor.RightBaseline),
        };
        // The nudge is applied last, after the per-direction offset, so both add up.
        return spot with { At = spot.At + shoulder };
    }

    /// <summary>The pin's own label offset, rotated and mirrored with the instance.</summary>
    public static Point2D Nudge(Torlalia.Core.Symbols.Pin pin, Placement placement)
    {
        ArgumentNullException.ThrowIfNull(pin);
        // A zero offset skips the transform, which would map the origin to itself anyway.
        if (pin.LabelDx == 0 && pin.LabelDy == 0)
            return Point2D.Origin;

        // The offset is a delta: rotate and mirror it, but do not translate it.
        var spun = placement with { At = Point2D.Origin };
        // For example, a quarter turn carries an offset of (2, 0) to a unit-grid perpendicular of
        // the same length, whatever the placement's origin.
        return spun.Apply(new Point2D(pin.LabelDx, pin.LabelDy));
    }

    /// <summary>
    /// The spot just past the attachment point along the pin's placed direction.
    /// </summary>
    private static PinLabelSpot House(Point2D at, PinDirection outward, double heightMm, double clearanceMm) => outward switch
    {
        PinDirection.Up => new PinLabelSpot(new Point2D(at.X, at.Y - clearanceMm), TextAnchor.CentreBaseline),
        PinDirection.Down => new PinLabelSpot(new Point2D(at.X, at.Y + clearanceMm + heightMm), TextAnchor.CentreBaseline),
        PinDirection.Left => new PinLabelSpot(
            new Point2D(at.X - clearanceMm, at.Y + heightMm / 2), TextAnchor.RightBaseline),
        _ => new PinLabelSpot(new Point2D(at.X + clearanceMm, at.Y + heightMm / 2), TextAnchor.LeftBaseline),
    };
}
