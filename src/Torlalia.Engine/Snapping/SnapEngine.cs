using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Snapping;

/// <summary>
/// The snap engine (D5): queries every registered provider for a point and resolves to one target —
/// strongest class present wins (a provider's <see cref="ISnapProvider.Priority"/>), closest candidate
/// within that class wins (a <c>null</c> result means even the grid was empty, which the always-on grid
/// provider normally prevents).
/// </summary>
public sealed class SnapEngine
{
    /// <summary>Builds an engine over an explicit set of providers, stored strongest-first.</summary>
    public SnapEngine(IEnumerable<ISnapProvider> providers)
    {
        // OrderByDescending is stable, so providers of equal priority keep the order they were
        // given, and that order settles ties in Snap.
        List<ISnapProvider> ordered = [];
        ordered.AddRange(providers.OrderByDescending(provider => provider.Priority));
        Providers = ordered.AsReadOnly();
    }

    /// <summary>The default engine: all five providers (connection pin, junction, page-link arrow, wire
    /// vertex, grid).</summary>
    public static SnapEngine CreateDefault() => new(
    [
        new ConnectionPointSnap(),
        new JunctionSnap(),
        new PageLinkArrowSnap(),
        new WireVertexSnap(),
        new GridSnap(),
    ]);

    /// <summary>Providers, stored strongest priority first.</summary>
    public IReadOnlyList<ISnapProvider> Providers { get; }

    /// <summary>Resolves <paramref name="cursor"/> to a snap target: strongest priority class present
    /// wins; closest candidate within that class wins (ties go to the provider stored first);
    /// <c>null</c> when no candidate is within tolerance.</summary>
    public SnapCandidate? Snap(Point2D cursor, double toleranceMm, SnapContext ctx)
    {
        (int Priority, SnapCandidate Candidate)? best = null;
        foreach (ISnapProvider provider in Providers)
        {
            foreach (SnapCandidate candidate in provider.GetCandidates(cursor, toleranceMm, ctx))
            {
                // Strict improvements only: equal priority + farther distance keeps the incumbent,
                // which is how "first stored wins" ties resolve.
                if (best is null || IsBetter(provider.Priority, candidate, best.Value))
                {
                    best = (provider.Priority, candidate);
                }
            }
        }

        return best?.Candidate;
    }

    /// <summary>The full ordered candidate list (for UI highlighting): by priority descending,
    /// distance ascending within a tie; non-winning candidates are exactly the rest of this list.</summary>
    public IReadOnlyList<SnapCandidate> Candidates(Point2D cursor, double toleranceMm, SnapContext ctx)
    {
        List<(int Priority, SnapCandidate Candidate)> all = [];
        foreach (ISnapProvider provider in Providers)
        {
            foreach (SnapCandidate candidate in provider.GetCandidates(cursor, toleranceMm, ctx))
            {
                all.Add((provider.Priority, candidate));
            }
        }

        // List.Sort is not stable, so candidates with equal priority and distance can come out in
        // any order here, unlike in Snap.
        all.Sort((a, b) =>
        {
            int byPriority = b.Priority.CompareTo(a.Priority);
            return byPriority != 0 ? byPriority : a.Candidate.DistanceMm.CompareTo(b.Candidate.DistanceMm);
        });

        List<SnapCandidate> result = [];
        result.AddRange(all.Select(entry => entry.Candidate));
        return result.AsReadOnly();
    }

    private static bool IsBetter(int priority, SnapCandidate candidate, (int Priority, SnapCandidate Candidate) incumbent)
    {
        // Any higher priority wins outright, however far away it is; a grid point at 0 mm still
        // loses to a pin 3 mm away.
        if (priority != incumbent.Priority)
        {
            return priority > incumbent.Priority;
        }

        return candidate.DistanceMm < incumbent.Candidate.DistanceMm;
    }
}
