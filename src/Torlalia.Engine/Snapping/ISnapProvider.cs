/*
 * Lists snap target kinds and a provider contract that returns candidates near a cursor within a
 * millimetre tolerance, with an integer priority.
 */
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Snapping;

public enum SnapKind
{
    ConnectionPoint,
    Junction,
    WireVertex,
    WireSegment,
    PageLink,
    Grid
}

public interface ISnapProvider
{
    int Priority { get; }
    IEnumerable<SnapCandidate> GetCandidates(Point2D cursor, double toleranceMm, SnapContext ctx);
}
