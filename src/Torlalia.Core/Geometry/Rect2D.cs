namespace Torlalia.Core.Geometry;

/// <summary>
/// Document-space rectangle, millimetres. Y axis points down, so (X, Y) is the top-left corner.
/// </summary>
public readonly record struct Rect2D(double X, double Y, double Width, double Height)
{
    public double Right => X + Width;
    public double Bottom => Y + Height;
    public Point2D TopLeft => new(X, Y);
    public Point2D Centre => new(X + Width / 2, Y + Height / 2);

    /// <summary>Grows by <paramref name="d"/> on each side; a negative value shrinks.</summary>
    public Rect2D Inflate(double d) => new(X - d, Y - d, Width + 2 * d, Height + 2 * d);

    /// <summary>Edges count as inside, so a pin on the outline is contained.</summary>
    public bool Contains(Point2D p) => p.X >= X && p.X <= Right && p.Y >= Y && p.Y <= Bottom;

    /// <summary>Touching edges intersect, so a zero-size rectangle still hits a query around it.</summary>
    public bool Intersects(Rect2D other) =>
        other.X <= Right && other.Right >= X && other.Y <= Bottom && other.Bottom >= Y;

    public Rect2D Union(Rect2D other) =>
        FromCorners(new(Math.Min(X, other.X), Math.Min(Y, other.Y)),
            new(Math.Max(Right, other.Right), Math.Max(Bottom, other.Bottom)));

    public static Rect2D FromCorners(Point2D a, Point2D b) => new(
        Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
}
