/*
 * An element at a point, facing in a LinkDirection, with an optional link group Id; its properties
 * change only inside this assembly.
 */
namespace Torlalia.Core.Documents;

using Torlalia.Core.Geometry;

public sealed class PageLinkArrow : ElementBase
{
    public Point2D Position { get; internal set; }
    public LinkDirection Direction { get; internal set; }
    public string? LinkGroupId { get; internal set; }
    internal PageLinkArrow(ElementId id, Point2D position, LinkDirection direction, string? linkGroupId)
        : base(id) { Position = position; Direction = direction; LinkGroupId = linkGroupId; }
}
