/*
 * Immutable millimetre point with vector arithmetic, distance, and grid helpers that snap a point
 * to a grid or test whether it already lies on one.
 */
namespace Torlalia.Core.Geometry;

/// <summary>
/// Document-space point, millimetres. Y axis points down.
/// </summary>
public readonly record struct Point2D(double X, double Y)
{
    public static Point2D operator +(Point2D a, Point2D b) => new(a.X + b.X, a.Y + b.Y);
    public static Point2D operator -(Point2D a, Point2D b) => new(a.X - b.X, a.Y - b.Y);
    public static Point2D operator *(Point2D a, double s) => new(a.X * s, a.Y * s);

    public double DistanceTo(Point2D other) => double.Hypot(X - other.X, Y - other.Y);

    /// <summary>
    /// Each coordinate is divided by the pitch, rounded to a whole step, and multiplied back. With
    /// pitch 2.5, X = 7.4 gives 2.96, which rounds to 3, so X becomes 7.5. Math.Round rounds exact
    /// halves to even.
    /// </summary>
    public Point2D SnappedTo(double gridPitchMm) => new(
        Math.Round(X / gridPitchMm) * gridPitchMm,
        Math.Round(Y / gridPitchMm) * gridPitchMm);

    /// <summary>
    /// Each coordinate is compared with its snapped value, so floating-point noise below the
    /// tolerance still counts as on the grid.
    /// </summary>
    public bool IsOnGrid(double gridPitchMm, double toleranceMm = 1e-6) =>
        Math.Abs(X - Math.Round(X / gridPitchMm) * gridPitchMm) <= toleranceMm &&
        Math.Abs(Y - Math.Round(Y / gridPitchMm) * gridPitchMm) <= toleranceMm;

    public override string ToString() => $"({X:0.###}, {Y:0.###})";

    public static readonly Point2D Origin = new(0, 0);
}
