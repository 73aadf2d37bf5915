using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Snapping;

/// <summary>Snaps to the nearest base-grid intersection — always produces a candidate (D5).</summary>
public sealed class GridSnap : ISnapProvider
{
    /// <summary>Priority of grid snap: last resort, below every structural target (D5).</summary>
    public const int DefaultPriority = 0;

    public int Priority { get; init; } = DefaultPriority;

    public IEnumerable<SnapCandidate> GetCandidates(Point2D cursor, double toleranceMm, SnapContext ctx)
    {
        // Unconditional: the grid is the floor that guarantees every snap resolves (D5).
        Point2D snapped = cursor.SnappedTo(ctx.BaseGridMm);
        // The grid candidate is produced even beyond toleranceMm, so the grid always gives a
        // result.
        yield return new SnapCandidate(snapped, SnapKind.Grid, ElementId: null, PinId: null, DistanceMm: snapped.DistanceTo(cursor));
    }
}
