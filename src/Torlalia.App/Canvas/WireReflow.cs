using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine;

namespace Torlalia.App.Canvas;

/// <summary>
/// Re-routes wires whose ends are bound to something that moves, so the far leg follows the end.
/// </summary>
public static class WireReflow
{
    /// <summary>
    /// Coordinates within a millionth of a millimetre count as equal when telling whether a leg is
    /// vertical or horizontal.
    /// </summary>
    private const double Epsilon = 1e-6;

    /// <summary>
    /// The new routes of every wire bound to a pin of <paramref name="instance"/> once it stands at
    /// <paramref name="newPlacement"/>.
    /// </summary>
    public static IReadOnlyList<(ElementId WireId, IReadOnlyList<Point2D> Vertices)> ForMovedInstance(
        PageContext ctx, SymbolInstance instance, Placement newPlacement)
    {
        var definition = ctx.ResolveSymbol(instance.SymbolDefId);
        return Reflow(ctx, reference => PinTarget(reference, instance, definition, newPlacement));
    }

    /// <summary>
    /// The new routes of every wire bound to <paramref name="junction"/> once it stands at
    /// <paramref name="newPosition"/>.
    /// </summary>
    public static IReadOnlyList<(ElementId WireId, IReadOnlyList<Point2D> Vertices)> ForMovedJunction(
        PageContext ctx, Junction junction, Point2D newPosition)
        => Reflow(ctx, reference => JunctionTarget(reference, junction.Id, newPosition));

    /// <summary>
    /// Moves the end at <paramref name="endIndex"/> to <paramref name="target"/>, keeping the adjacent leg
    /// square: its neighbour slides along with the end, and a straight two-point wire that would turn
    /// diagonal gets a corner.
    /// </summary>
    public static void DragEnd(List<Point2D> vertices, int endIndex, Point2D target)
    {
        if (vertices.Count == 0)
        {
            return;
        }

        var end = vertices[endIndex];
        // A two-point wire has no neighbour vertex to slide, so squaring it means adding a corner
        // instead.
        if (vertices.Count == 2)
        {
            var other = vertices[endIndex == 0 ? 1 : 0];
            // The leg's orientation is read before the end moves; once the end is overwritten it
            // can no longer be told.
            var vertical = Math.Abs(other.X - end.X) < Epsilon;
            var horizontal = Math.Abs(other.Y - end.Y) < Epsilon;
            vertices[endIndex] = target;

            Point2D? corner = null;
            // Example: other (0,0), end (0,10), target (5,10) gives corner (5,0), so the route
            // becomes (0,0),(5,0),(5,10) with the start as index 0.
            if (vertical && Math.Abs(target.X - other.X) >= Epsilon)
            {
                corner = new Point2D(target.X, other.Y);
            }
            else if (horizontal && Math.Abs(target.Y - other.Y) >= Epsilon)
            {
                corner = new Point2D(other.X, target.Y);
            }

            // A corner coinciding with either point would add a zero-length leg, so it is dropped.
            if (corner is { } bend && bend != target && bend != other)
            {
                vertices.Insert(1, bend);
            }
            return;
        }

        // The last end's neighbour is the second-to-last vertex, found by position, so a corner
        // inserted at index 1 still leaves the far end's neighbour correct.
        var neighbourIndex = endIndex == 0 ? 1 : endIndex - 1;
        var neighbour = vertices[neighbourIndex];
        // Only the coordinate the leg shares with the end moves, so the leg stays straight while
        // the rest of the route is untouched.
        if (Math.Abs(neighbour.X - end.X) < Epsilon)
        {
            neighbour = neighbour with { X = target.X };
            vertices[neighbourIndex] = neighbour;
        }
        else if (Math.Abs(neighbour.Y - end.Y) < Epsilon)
        {
            neighbour = neighbour with { Y = target.Y };
            vertices[neighbourIndex] = neighbour;
        }
        vertices[endIndex] = target;
    }

    private static IReadOnlyList<(ElementId WireId, IReadOnlyList<Point2D> Vertices)> Reflow(
        PageContext ctx, Func<ConnectionRef?, Point2D?> targetOf)
    {
        var reflowed = new List<(ElementId WireId, IReadOnlyList<Point2D> Vertices)>();
        foreach (var element in ctx.Page.Elements)
        {
            if (element is not Wire wire)
            {
                continue;
            }

            List<Point2D>? route = null;
            // A wire bound at both ends to the moved element gets both ends dragged on one shared
            // copy.
            if (targetOf(wire.StartRef) is { } start)
            {
                route = wire.Vertices.ToList();
                DragEnd(route, 0, start);
            }

            if (targetOf(wire.EndRef) is { } end)
            {
                route ??= wire.Vertices.ToList();
                // The end index is taken after the start drag, because a two-point wire may have
                // gained a corner and grown to three points.
                DragEnd(route, route.Count - 1, end);
            }

            if (route is not null)
            {
                reflowed.Add((wire.Id, route));
            }
        }

        return reflowed;
    }

    private static Point2D? PinTarget(
        ConnectionRef? reference, SymbolInstance instance, SymbolDefinition definition, Placement newPlacement)
    {
        // A junction binding carries no pin, so pin-less references are never steered by a device
        // move.
        if (reference is not { } bound || bound.ElementId != instance.Id || bound.PinId is null)
        {
            return null;
        }

        // A reference naming a pin the definition lacks leaves that end where it is.
        var pin = definition.Pins.FirstOrDefault(p => p.Id == bound.PinId);
        if (pin is null)
        {
            return null;
        }

        return newPlacement.Apply(pin.At);
    }

    private static Point2D? JunctionTarget(ConnectionRef? reference, ElementId junctionId, Point2D newPosition)
    {
        // Only pin-less references bind to a junction; one with a pin can never match here even
        // with the same element id.
        if (reference is { PinId: null } bound && bound.ElementId == junctionId)
        {
            return newPosition;
        }

        return null;
    }
}
