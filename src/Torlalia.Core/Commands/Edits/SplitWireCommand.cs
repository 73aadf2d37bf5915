/*
 * Execute finds the wire's position in the page's element list and uses FindSegment to locate the
 * segment holding the split point. On its first run it also builds the two halves and the
 * junction. It then swaps the wire for the halves at the same position and appends the junction.
 * Undo removes all three and reinserts the original at the saved index. Because the built objects
 * are kept, redo reinserts the same objects with the same ids.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Splits a wire at an interior point: the wire is replaced by two wires joined
/// at a new junction placed at that point.
/// </summary>
public sealed class SplitWireCommand : IEditCommand
{
    private readonly PageId _pageId;
    private readonly ElementId _wireId;
    private readonly Point2D _at;

    private Wire _original = null!;
    /// <summary>
    /// The saved position lets the halves take the original's place in the list, and lets Undo put
    /// the wire back in that place.
    /// </summary>
    private int _originalIndex;
    private Wire _firstHalf = null!;
    private Wire _secondHalf = null!;
    private Junction _junction = null!; // created once, reused across redo

    public SplitWireCommand(PageId pageId, ElementId wireId, Point2D at)
    {
        _pageId = pageId;
        _wireId = wireId;
        _at = at;
    }

    public string Label => "Split wire";

    /// <summary>The junction created by this split (stable across execute/undo/redo).</summary>
    public ElementId JunctionId => (_junction ?? throw new InvalidOperationException("Not executed.")).Id;

    public void Execute(DocumentContext ctx)
    {
        Page page = ctx.Project.FindPage(_pageId) ?? throw new InvalidOperationException($"Page {_pageId} not found.");
        _originalIndex = page.ElementsMutable.FindIndex(e => e.Id == _wireId);
        _original = _originalIndex >= 0
            ? page.ElementsMutable[_originalIndex] as Wire
            : null;
        if (_original == null)
        {
            throw new InvalidOperationException($"Wire {_wireId} not found on page {_pageId}.");
        }

        // This runs on every Execute, including redo, so a point that is not on the wire throws
        // before the page is changed.
        int segment = FindSegment(_original.Vertices, _at);
        if (_junction == null)
        {
            _junction = new Junction(ElementId.New(), _at);
            // Example: with vertices (0,0),(10,0),(10,10) and the point (10,5), FindSegment
            // returns 1. The first half is then (0,0),(10,0),(10,5) and the second half is
            // (10,5),(10,10).
            var firstVertices = _original.Vertices.Take(segment + 1).ToList();
            // The point is added only when it does not equal the last vertex taken. A split
            // exactly on vertex i therefore ends the first half at that vertex without a
            // duplicate.
            if (firstVertices[^1] != _at)
            {
                firstVertices.Add(_at);
            }

            var secondVertices = new List<Point2D> { _at };
            secondVertices.AddRange(_original.Vertices.Skip(segment + 1));

            // Only the first half inherits the wire number; the second half starts without one.
            _firstHalf = new Wire(ElementId.New(), firstVertices, _original.Style)
            {
                StartRef = _original.StartRef,
                EndRef = ConnectionRef.ToJunction(_junction.Id),
                WireNumber = _original.WireNumber,
            };
            _secondHalf = new Wire(ElementId.New(), secondVertices, _original.Style)
            {
                StartRef = ConnectionRef.ToJunction(_junction.Id),
                EndRef = _original.EndRef,
            };
        }

        page.ElementsMutable.RemoveAt(_originalIndex);
        page.ElementsMutable.Insert(_originalIndex, _firstHalf);
        page.ElementsMutable.Insert(_originalIndex + 1, _secondHalf);
        page.ElementsMutable.Add(_junction);

        ctx.Changes.Publish(new ElementRemoved(_pageId, _wireId));
        ctx.Changes.Publish(new ElementAdded(_pageId, _firstHalf.Id));
        ctx.Changes.Publish(new ElementAdded(_pageId, _secondHalf.Id));
        ctx.Changes.Publish(new ElementAdded(_pageId, _junction.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        Page page = ctx.Project.FindPage(_pageId)!;
        page.ElementsMutable.Remove(_firstHalf);
        page.ElementsMutable.Remove(_secondHalf);
        page.ElementsMutable.Remove(_junction);
        // The index is clamped to the current count so the insert stays in range if the list has
        // shrunk since Execute.
        page.ElementsMutable.Insert(Math.Min(_originalIndex, page.ElementsMutable.Count), _original);
        ctx.Changes.Publish(new ElementRemoved(_pageId, _firstHalf.Id));
        ctx.Changes.Publish(new ElementRemoved(_pageId, _secondHalf.Id));
        ctx.Changes.Publish(new ElementRemoved(_pageId, _junction.Id));
        ctx.Changes.Publish(new ElementAdded(_pageId, _wireId));
    }

    /// <summary>Index of the segment (from vertex i to i+1) containing <paramref name="at"/>.</summary>
    private static int FindSegment(IReadOnlyList<Point2D> vertices, Point2D at)
    {
        for (int i = 0; i < vertices.Count - 1; i++)
        {
            Point2D a = vertices[i], b = vertices[i + 1];
            double len = a.DistanceTo(b);
            // Segments shorter than 0.01 are skipped, which also avoids dividing by a near-zero
            // squared length below.
            if (len < 0.01)
            {
                continue;
            }

            // Projects the point onto the segment. t is the dot product of (at - a) and (b - a)
            // divided by the squared length, clamped to 0..1 so the foot stays on the segment.
            double t = Math.Clamp(((at.X - a.X) * (b.X - a.X) + (at.Y - a.Y) * (b.Y - a.Y))
                                  / (len * len), 0, 1);
            var foot = new Point2D(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y));
            // The first segment within 0.01 of the point wins, so a point on a shared vertex
            // returns the earlier segment.
            if (at.DistanceTo(foot) <= 0.01)
            {
                return i;
            }
        }

        throw new InvalidOperationException($"Point {at} does not lie on the wire.");
    }
}
