namespace Torlalia.Engine.HitTesting;

using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Bounds;

/// <summary>
/// A uniform-grid spatial index over the element bounds registry — SPEC §35.
///
/// <para>The index buckets each element into every cell its bounds rectangle
/// touches, so both queries — "which elements overlap this region" (pick,
/// rubber-band) and "which elements are under this point" (click hit, hover)
/// — visit only the cells involved instead of every element on the page.
/// Bounds come from the shared <see cref="ElementBoundsRegistry"/>.</para>
///
/// <para><see cref="Rebuild"/> replaces results wholesale — no
/// accumulation. <see cref="Update"/> uses the element id alone to find the
/// element on the current context, so it serves both a property edit
/// (same id, fresh bounds) and a geometry move. A query's candidate ids are
/// de-duplicated (a wide element spans many cells) and bounds-tested down to
/// the exact intersects set.</para>
/// </summary>
public sealed class SpatialHash
{
    /// <summary>The default bucket edge length, mm (SPEC §35).</summary>
    public const double DefaultBucketMm = 20.0;

    private readonly ElementBoundsRegistry _bounds;
    private readonly Dictionary<ElementId, Entry> _entries = new();
    private readonly Dictionary<(int Col, int Row), List<ElementId>> _buckets = new();
    private PageContext? _context;

    /// <summary>
    /// Constructs an index over the supplied bounds registry with the given
    /// bucket edge length (SPEC §35). An empty index is returned until
    /// <see cref="Rebuild"/> supplies a page context.
    /// </summary>
    public SpatialHash(ElementBoundsRegistry bounds, double bucketMm = DefaultBucketMm)
    {
        // Written as a negated comparison so NaN also fails the check; a plain "bucketMm <= 0"
        // would let NaN through and every cell index would then be garbage.
        if (!(bucketMm > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(bucketMm), bucketMm, "Bucket size must be positive.");
        }

        _bounds = bounds;
        BucketMm = bucketMm;
    }

    /// <summary>Bucket edge length, mm.</summary>
    public double BucketMm { get; }

    /// <summary>How many elements the current index covers.</summary>
    public int Count => _entries.Count;

    /// <summary>
    /// The context the index was last rebuilt against; <c>null</c> before the
    /// first <see cref="Rebuild"/>.
    /// </summary>
    public PageContext? Context => _context;

    /// <summary>
    /// Rebuilds the index from a page context's element list (SPEC §35) —
    /// prior results are discarded, never accumulated.
    /// </summary>
    public void Rebuild(PageContext ctx)
    {
        // The context is stored before the loop so a later Update looks elements up on this same
        // page, not an earlier one.
        _context = ctx;
        // Both maps are cleared together, because an entry left in either without the other would
        // make Remove or Query see stale cells.
        _entries.Clear();
        _buckets.Clear();

        IReadOnlyList<ElementBase> elements = ctx.Page.Elements;
        for (int i = 0; i < elements.Count; i++)
        {
            // The loop index is the draw index, so element 0 sits at the bottom and later elements
            // draw on top.
            Insert(elements[i].Id, _bounds.Of(elements[i], ctx), i);
        }
    }

    /// <summary>
    /// Replaces one element's bucket entries (SPEC §35), leaving the rest of
    /// the index untouched. The element is addressed by id — looked up afresh
    /// on the context passed to the last <see cref="Rebuild"/>. An element no
    /// longer on the page is simply dropped from the index.
    /// </summary>
    public void Update(ElementId id)
    {
        PageContext ctx = RequireContext();

        // Removing first clears the old cells using the bounds stored at insert time. If the
        // element moved, its new bounds would name different cells and leave the old ids behind.
        Remove(id);
        IReadOnlyList<ElementBase> elements = ctx.Page.Elements;
        // This is a linear scan by id, so each call costs the page length. If the id is no longer
        // on the page, nothing is reinserted and the element simply drops out of the index.
        for (int i = 0; i < elements.Count; i++)
        {
            if (elements[i].Id != id)
            {
                continue;
            }

            Insert(id, _bounds.Of(elements[i], ctx), i);
            return;
        }
    }

    /// <summary>Drops an element's bucket entries; no-op if absent.</summary>
    public void Remove(ElementId id)
    {
        if (!_entries.Remove(id, out Entry entry))
        {
            return;
        }

        // This relies on BucketKeys giving the same cells for the same rectangle, which holds
        // because Entry keeps the exact bounds Insert used.
        foreach ((int col, int row) in BucketKeys(entry.Bounds))
        {
            if (_buckets.TryGetValue((col, row), out List<ElementId>? ids))
            {
                ids.Remove(id);
                if (ids.Count == 0)
                {
                    // Empty buckets are dropped so the dictionary does not grow with cells nothing
                    // occupies.
                    _buckets.Remove((col, row));
                }
            }
        }
    }

    /// <summary>
    /// Candidate element ids whose bounds intersect the given mm rectangle
    /// (SPEC §35), each bounds-tested exactly against the query rect (buckets
    /// are conservative). Ordered in page draw order — bottom to top.
    /// </summary>
    public IReadOnlyList<ElementId> Query(Rect2D area)
    {
        RequireContext();

        // A HashSet collapses the copies of a wide element that turn up in several cells. With a
        // 20 mm bucket, a 50 mm wire starting at x=0 sits in columns 0 to 2, so it appears three
        // times.
        HashSet<ElementId> candidates = new();
        foreach ((int col, int row) in BucketKeys(area))
        {
            if (_buckets.TryGetValue((col, row), out List<ElementId>? ids))
            {
                foreach (ElementId id in ids)
                {
                    candidates.Add(id);
                }
            }
        }

        List<ElementId> hits = new(candidates.Count);
        foreach (ElementId id in candidates)
        {
            // Cells only narrow the search; a shared cell does not mean overlap, so each candidate
            // still gets the exact rectangle test.
            if (_entries[id].Bounds.Intersects(area))
            {
                hits.Add(id);
            }
        }

        // HashSet order is undefined, so the sort by draw index is what makes the result
        // bottom-to-top.
        hits.Sort((a, b) => _entries[a].DrawIndex.CompareTo(_entries[b].DrawIndex));
        return hits;
    }

    /// <summary>
    /// Candidate element ids whose bounds intersect the square centred at
    /// <paramref name="at"/> with half-width <paramref name="toleranceMm"/>
    /// (SPEC §42). Delegates to the rectangle query
    /// (<see cref="Query(Rect2D)"/>), so candidates carry the same exact
    /// bounds-intersects guarantee and draw order.
    /// </summary>
    public IReadOnlyList<ElementId> Query(Point2D at, double toleranceMm)
    {
        // For at=(10,10) with tolerance 2, this builds a 4×4 square whose corner is at (8,8).
        return Query(new Rect2D(at.X - toleranceMm, at.Y - toleranceMm, 2 * toleranceMm, 2 * toleranceMm));
    }

    /// <summary>
    /// The last-indexed bounds of an element (SPEC §35), if it is in the index.
    /// </summary>
    public bool TryGetBounds(ElementId id, out Rect2D bounds)
    {
        if (_entries.TryGetValue(id, out Entry entry))
        {
            bounds = entry.Bounds;
            return true;
        }

        bounds = default;
        return false;
    }

    /// <summary>
    /// An element's draw index in the page list (bottom-to-top) recorded when
    /// it was indexed, or <c>-1</c> if it is not in the index (SPEC §42).
    /// </summary>
    public int DrawIndexOf(ElementId id) =>
        _entries.TryGetValue(id, out Entry entry) ? entry.DrawIndex : -1;

    internal PageContext RequireContext() =>
        _context ?? throw new InvalidOperationException("The spatial hash has not been built; call Rebuild first.");

    private void Insert(ElementId id, Rect2D bounds, int drawIndex)
    {
        // An id inserted twice replaces its entry, but the ids already in the old cells stay;
        // Remove must always run before a re-insert.
        _entries[id] = new Entry(bounds, drawIndex);
        foreach ((int col, int row) in BucketKeys(bounds))
        {
            if (!_buckets.TryGetValue((col, row), out List<ElementId>? ids))
            {
                ids = new List<ElementId>();
                _buckets[(col, row)] = ids;
            }

            ids.Add(id);
        }
    }

    private IEnumerable<(int Col, int Row)> BucketKeys(Rect2D bounds)
    {
        // Flooring sends negative coordinates to negative columns, so -0.5 mm maps to column -1,
        // not 0. An edge that lies exactly on a cell line also claims the next cell.
        int minCol = IndexOf(bounds.X);
        int maxCol = IndexOf(bounds.Right);
        int minRow = IndexOf(bounds.Y);
        int maxRow = IndexOf(bounds.Bottom);

        // Every rectangle, even zero-size, yields at least one cell because min is never greater
        // than max for non-negative sizes.
        for (int row = minRow; row <= maxRow; row++)
        {
            for (int col = minCol; col <= maxCol; col++)
            {
                yield return (col, row);
            }
        }
    }

    private int IndexOf(double mm) => (int)Math.Floor(mm / BucketMm);

    private readonly record struct Entry(Rect2D Bounds, int DrawIndex);
}
