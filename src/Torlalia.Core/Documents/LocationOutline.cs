/*
 * An element marking a rectangular area, with an optional name and an optional offset for that
 * name, all set only within this assembly.
 */
namespace Torlalia.Core.Documents;

using Torlalia.Core.Geometry;

public sealed class LocationOutline : ElementBase
{
    public Rect2D Bounds { get; internal set; }
    public string? Name { get; internal set; }
    public Point2D? NameOffset { get; internal set; }
    internal LocationOutline(ElementId id, Rect2D bounds, string? name) : base(id) { Bounds = bounds; Name = name; }
}
