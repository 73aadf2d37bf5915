namespace Torlalia.Core.Geometry;

/// <summary>
/// Rigid transform applied when a <c>PlacedSymbol</c> is
/// drawn. Rotation is in quarter turns clockwise (screen coordinates, y down),
/// applied after the optional mirror about the local Y axis.
/// </summary>
public readonly record struct Placement(Point2D At, int RotationSteps, bool MirrorX)
{
    public static Placement AtPoint(Point2D at) => new(at, 0, false);

    /// <summary>Rotation normalised into the range 0..3.</summary>
    public int NormalisedRotation => ((RotationSteps % 4) + 4) % 4;

    public Point2D Apply(Point2D local)
    {
        // The mirror comes first, so a mirrored then rotated symbol differs from one rotated then
        // mirrored.
        var p = MirrorX ? local with { X = -local.X } : local;
        // Worked example: local (2, 0) with one quarter turn gives (0, 2), which is 2 mm further
        // down the screen.
        p = NormalisedRotation switch
        {
            1 => new Point2D(-p.Y, p.X),   // 90 deg CW
            2 => new Point2D(-p.X, -p.Y),  // 180
            3 => new Point2D(p.Y, -p.X),   // 270 CW (= 90 CCW)
            _ => p,
        };
        return p + At;
    }

    /// <summary>
    /// The stored rotation is normalised before adding, so it stays small even after repeated
    /// turns; negative turns are accepted.
    /// </summary>
    public Placement Rotated(int quarterTurnsCw) => this with { RotationSteps = NormalisedRotation + quarterTurnsCw };
    public Placement Mirrored() => this with { MirrorX = !MirrorX };
    public Placement MovedTo(Point2D at) => this with { At = at };
}
