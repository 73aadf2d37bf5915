using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Snapping;

/// <summary>
/// Snaps to placed-symbol connection pins — absolute positions in page coordinates, via each
/// instance's placement. The top-priority provider (D5).
/// </summary>
public sealed class ConnectionPointSnap : ISnapProvider
{
    /// <summary>Priority of connection pins: highest of all providers (D5).</summary>
    public const int DefaultPriority = 100;

    /// <summary>Higher priority wins ties; connection pins outrank everything else.</summary>
    public int Priority { get; init; } = DefaultPriority;

    public IEnumerable<SnapCandidate> GetCandidates(Point2D cursor, double toleranceMm, SnapContext ctx)
    {
        foreach (Core.Documents.ElementBase element in ctx.Page.Elements)
        {
            if (element is not Core.Documents.SymbolInstance instance || ctx.IsExcluded(instance.Id))
            {
                continue;
            }

            // Pins are stored in symbol space; every pin is mapped through the instance placement
            // to page coordinates before the distance check.
            Core.Symbols.SymbolDefinition symbol = ctx.ResolveSymbol(instance.SymbolDefId);
            foreach (Core.Symbols.Pin pin in symbol.Pins)
            {
                Point2D absolute = instance.Placement.Apply(pin.At);
                double distance = absolute.DistanceTo(cursor);
                if (distance <= toleranceMm)
                {
                    // The pin id lets the caller connect a wire to this exact pin, not just to the
                    // symbol.
                    yield return new SnapCandidate(absolute, SnapKind.ConnectionPoint, instance.Id, pin.Id, distance);
                }
            }
        }
    }
}
