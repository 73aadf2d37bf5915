using Torlalia.Core.Devices;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Documents;

/// <summary>An orthogonal wire: the ordered vertices are the break points the wire passes through.</summary>
public sealed class Wire : ElementBase
{
    /// <summary>
    /// Vertex order matters: the first vertex is where StartRef attaches and the last is where
    /// EndRef attaches.
    /// </summary>
    private readonly List<Point2D> _vertices;

    internal Wire(ElementId id, IEnumerable<Point2D> vertices, WireStyle style)
        : base(id)
    {
        // Copies the vertices, so later changes to the caller's sequence do not reach the wire.
        _vertices = [.. vertices];
        Style = style;
    }

    /// <summary>The orthogonal break points, in order from start to end.</summary>
    public IReadOnlyList<Point2D> Vertices => _vertices;

    /// <summary>Mutable vertices, for the editing layer.</summary>
    internal List<Point2D> VerticesMutable => _vertices;

    /// <summary>The style of the wire.</summary>
    public WireStyle Style { get; internal set; }

    /// <summary>The connection at the wire's first vertex; null when free.</summary>
    public ConnectionRef? StartRef { get; internal set; }

    /// <summary>The connection at the wire's last vertex; null when free.</summary>
    public ConnectionRef? EndRef { get; internal set; }

    /// <summary>The wire number, like "W12", rendered on the wire.</summary>
    public string? WireNumber { get; internal set; }

    /// <summary>The offset from the wire's midpoint to place the wire number text; null places it at the canvas default.</summary>
    public Point2D? WireNumberOffset { get; internal set; }
}
