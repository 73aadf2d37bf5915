/*
 * A junction element placed at a point; its position changes only inside this assembly.
 */
namespace Torlalia.Core.Documents;

using Torlalia.Core.Geometry;

public sealed class Junction : ElementBase
{
    public Point2D Position { get; internal set; }
    internal Junction(ElementId id, Point2D position) : base(id) => Position = position;
}
