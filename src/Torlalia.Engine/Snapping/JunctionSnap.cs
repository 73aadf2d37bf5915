using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Snapping;

/// <summary>Snaps to junction markers.</summary>
public sealed class JunctionSnap : ISnapProvider
{
    /// <summary>Priority of junction markers (D5).</summary>
    public const int DefaultPriority = 80;

    /// <summary>Higher priority wins ties; junctions outrank wires and the grid (D5).</summary>
    public int Priority { get; init; } = DefaultPriority;

    public IEnumerable<SnapCandidate> GetCandidates(Point2D cursor, double toleranceMm, SnapContext ctx)
    {
        foreach (Core.Documents.ElementBase element in ctx.Page.Elements)
        {
            if (element is not Core.Documents.Junction junction || ctx.IsExcluded(junction.Id))
            {
                continue;
            }

            // Junctions are point targets: only the marker position is offered, never a point
            // along it.
            double distance = junction.Position.DistanceTo(cursor);
            if (distance <= toleranceMm)
            {
                yield return new SnapCandidate(junction.Position, SnapKind.Junction, junction.Id, PinId: null, distance);
            }
        }
    }
}
