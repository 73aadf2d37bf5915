using Torlalia.Core.Geometry;
using System.Collections.Generic;

namespace Torlalia.Engine.HitTesting;

/// <summary>
/// Orchestrates hit testing: asks the page's SpatialHash for candidates within tolerance,
/// runs the registered tester for each, and ranks the results with HitRanking.
/// </summary>
public sealed class HitTester
{
    /// <summary>Creates the hit tester, dispatching to the given registry.</summary>
    public HitTester(ElementHitTesterRegistry registry) => _registry = registry;

    /// <summary>Creates a tester dispatching to ElementHitTesterRegistry.CreateDefault().</summary>
    public static HitTester CreateDefault() => new(ElementHitTesterRegistry.CreateDefault());

    /// <summary>
    /// The single best hit at the given page point, or null when nothing is close enough.
    /// Returns HitRanking.Best over what HitTestAll orders, so it always agrees with it.
    /// </summary>
    public HitResult? HitTest(SpatialHash hash, Point2D at, double toleranceMm)
    {
        // Best walks the same collected hits with the same Compare that Order sorts by, so its
        // answer matches HitTestAll's first entry.
        return HitRanking.Best(Collect(hash, at, toleranceMm));
    }
    /// <summary>
    /// Collects every element-level hit at <c>at</c> within <c>toleranceMm</c> — each resolved
    /// element yields every hit its tester reports — ordered by <see cref="HitRanking.Order"/>.
    /// </summary>
    public IReadOnlyList<HitResult> HitTestAll(SpatialHash hash, Point2D at, double toleranceMm)
    {
        return HitRanking.Order(Collect(hash, at, toleranceMm));
    }

    /// <summary>
    /// Shared candidate collection for HitTest and HitTestAll. Queried ids that no longer
    /// resolve to an element on the page are skipped.
    /// </summary>
    private System.Collections.Generic.List<RankedHit> Collect(SpatialHash hash, Point2D at, double toleranceMm)
    {
        // Context and page come from the hash, so every tester sees the same page that produced
        // the candidate ids.
        var context = hash.RequireContext();
        var page = context.Page;
        var candidates = hash.Query(at, toleranceMm);
        var ranked = new System.Collections.Generic.List<RankedHit>();
        foreach (var id in candidates)
        {
            var element = page.FindElement(id);
            if (element is null)
            {
                // An id the hash still returns but the page no longer holds is skipped rather than
                // treated as an error.
                continue;
            }
            // The draw index is looked up once per element and shared by all of its hits.
            var drawIndex = hash.DrawIndexOf(id);
            // Throws for an element type with no registered tester instead of skipping it.
            foreach (var hit in _registry.Test(element, at, toleranceMm, context))
            {
                ranked.Add(new RankedHit(hit, drawIndex));
            }
        }
        return ranked;
    }
    private readonly ElementHitTesterRegistry _registry;
}
