using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Snapping;

/// <summary>Snaps to decorative page-link arrows (directional markers for cross-page links).</summary>
public sealed class PageLinkArrowSnap : ISnapProvider
{
    /// <summary>Priority of page-link arrows (D5).</summary>
    public const int DefaultPriority = 80;

    /// <summary>Higher priority wins ties; page-link arrows outrank wires and the grid (D5).</summary>
    public int Priority { get; init; } = DefaultPriority;

    /// <summary>
    /// Arrows share priority 80 with junctions; between the two, the closer wins, and on an equal
    /// distance the provider stored first wins.
    /// </summary>
    public IEnumerable<SnapCandidate> GetCandidates(Point2D cursor, double toleranceMm, SnapContext ctx)
    {
        foreach (Core.Documents.ElementBase element in ctx.Page.Elements)
        {
            if (element is not Core.Documents.PageLinkArrow arrow || ctx.IsExcluded(arrow.Id))
            {
                continue;
            }

            // Only the arrow's position is a target, not its drawn shape.
            double distance = arrow.Position.DistanceTo(cursor);
            if (distance <= toleranceMm)
            {
                yield return new SnapCandidate(arrow.Position, SnapKind.PageLink, arrow.Id, PinId: null, distance);
            }
        }
    }
}
