using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlalia.Engine.HitTesting;

/// <summary>
/// Deterministic ordering for hit candidates: an element type wins over close contenders
/// first, then distance, then front-most on the page.
/// </summary>
public static class HitRanking
{
    /// <summary>Hits within this many millimetres of each other are treated as equally close.</summary>
    public const double DistanceEpsilonMm = 1e-9;

    /// <summary>
    /// Higher number wins first. Pin=4, Wire=3, Junction=3, SymbolBody=2,
    /// PageLinkArrow=2, Text=1, LocationOutline=1; an unlisted kind throws.
    /// </summary>
    public static int PriorityOf(HitKind kind) => kind switch
    {
        HitKind.Pin => 4,
        HitKind.Wire => 3,
        HitKind.Junction => 3,
        HitKind.SymbolBody => 2,
        HitKind.PageLinkArrow => 2,
        HitKind.Text => 1,
        HitKind.LocationOutline => 1,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown hit kind."),
    };

    /// <summary>
    /// Sorts candidates for stable, reproducible reporting: PriorityOf descending, then
    /// distance, then front-most on the page first.
    /// </summary>
    public static IReadOnlyList<HitResult> Order(IEnumerable<RankedHit> hits)
    {
        // The input is copied so the caller's sequence is enumerated once and never reordered.
        var sorted = new List<RankedHit>(hits);
        sorted.Sort(Compare);
        // DrawIndex is used only for ordering and is dropped from the returned hits.
        return [.. sorted.Select(static ranked => ranked.Hit)];
    }

    /// <summary>
    /// The single best candidate or null for an empty collection.
    /// Uses the same ordering as Order, so Best and Order.First always agree.
    /// </summary>
    public static HitResult? Best(IEnumerable<RankedHit> hits)
    {
        RankedHit? best = null;

        foreach (var hit in hits)
        {
            // Strict less-than keeps the earlier hit when Compare returns 0, i.e. same kind, same
            // distance within epsilon and same DrawIndex.
            if (best is null || Compare(hit, best.Value) < 0)
            {
                best = hit;
            }
        }

        return best?.Hit;
    }

    /// <summary>Negative when a ranks ahead of b; the ordering every other member uses.</summary>
    public static int Compare(RankedHit a, RankedHit b)
    {
        // 1) Element type wins: a higher-priority kind outranks ordinary distance order.
        int byPriority = PriorityOf(b.Hit.Kind).CompareTo(PriorityOf(a.Hit.Kind));
        if (byPriority != 0)
        {
            // b comes before a in the call above, so a higher priority ranks first; e.g. a Pin at
            // 2 mm beats a Wire at 0 mm.
            return byPriority;
        }

        // 2) Same kind: closer wins only by a real margin, not by float noise.
        if (Math.Abs(a.Hit.DistanceMm - b.Hit.DistanceMm) > DistanceEpsilonMm)
        {
            // A smaller distance ranks first; e.g. 0.5 mm ahead of 1.2 mm.
            return a.Hit.DistanceMm.CompareTo(b.Hit.DistanceMm);
        }

        // 3) Front-most on the page (larger z-order) wins genuine ties.
        return b.DrawIndex.CompareTo(a.DrawIndex);
    }
}
