using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.Symbols;

/// <summary>
/// A library symbol placed in a circuit: <see cref="Placement.Apply"/> maps its local points
/// and directions into circuit coordinates.
/// </summary>
public static class PlacedSymbol
{
    /// <summary>A symbol's bounds mapped through a <see cref="Placement"/>, re-sorted.</summary>
    public static Rect2D Bounds(Rect2D bounds, Placement placement) =>
        Rect2D.FromCorners(
            placement.Apply(bounds.TopLeft),
            placement.Apply(new Point2D(bounds.Right, bounds.Bottom)));

    /// <summary>
    /// A graphic primitive mapped through a <see cref="Placement"/>: points move, arcs rotate
    /// and mirror, text moves by the placement's origin, and anything else is returned
    /// unchanged.
    /// </summary>
    public static GraphicPrimitive Transform(GraphicPrimitive primitive, Placement placement) =>
        primitive switch
        {
            LinePrimitive line => line with { A = placement.Apply(line.A), B = placement.Apply(line.B) },
            RectPrimitive rect => rect with { Rect = Bounds(rect.Rect, placement) },
            CirclePrimitive circle => circle with { Centre = placement.Apply(circle.Centre) },
            ArcPrimitive arc => TransformArc(arc, placement),
            PolylinePrimitive polyline => polyline with
            {
                Points = [.. polyline.Points.Select(placement.Apply)],
            },
            TextPrimitive text => new TextPrimitive(text.At + placement.At, text.Text, text.HeightMm),
            _ => primitive,
        };

    /// <summary>
    /// A pin direction mapped through a rotation and mirroring.
    /// </summary>
    public static PinDirection Transform(PinDirection direction, Placement placement)
    {
        // The mapped unit vector is rounded to the unit grid before it is matched.
        var mapped = (placement with { At = Point2D.Origin }).Apply(UnitVector(direction));

        // Rounding absorbs floating error from rotation; without it a mapped 0 such as 6e-17 would
        // miss every case and fall to Right.
        return ((int)Math.Round(mapped.X), (int)Math.Round(mapped.Y)) switch
        {
            (0, -1) => PinDirection.Up,
            (0, 1) => PinDirection.Down,
            (-1, 0) => PinDirection.Left,
            _ => PinDirection.Right,
        };
    }

    /// <summary>
    /// These vectors must agree with the matches in Transform; Y points down, so Up is negative.
    /// </summary>
    private static Point2D UnitVector(PinDirection direction) => direction switch
    {
        PinDirection.Up => new Point2D(0, -1),
        PinDirection.Down => new Point2D(0, 1),
        PinDirection.Left => new Point2D(-1, 0),
        _ => new Point2D(1, 0),
    };

    // Mirroring reflects the start angle about the vertical axis and reverses the sweep;
    // rotation then turns the start angle 90° per quarter turn.
    private static ArcPrimitive TransformArc(ArcPrimitive arc, Placement placement)
    {
        // Reflection about the vertical axis sends angle a to 180 − a; for example, a start of 30°
        // becomes 150°.
        var start = placement.MirrorX ? 180 - arc.StartDeg : arc.StartDeg;
        // A mirror reverses the turning sense, so a sweep of 90° becomes −90° while covering the
        // same arc.
        var sweep = placement.MirrorX ? -arc.SweepDeg : arc.SweepDeg;
        // Mirroring is applied before rotation, matching the order the start angle is built in;
        // for example, mirrored 30° with one quarter turn gives 150 + 90 = 240°. Angles are not
        // reduced to a range.
        return arc with
        {
            Centre = placement.Apply(arc.Centre),
            StartDeg = start + 90 * placement.NormalisedRotation,
            SweepDeg = sweep,
        };
    }
}
