/*
 * Plans a drag of the selected page elements by an offset in millimetres. Each selected element
 * whose exact type has a registered mover contributes one planned move. Every wire on the page is
 * then checked against those moving elements. A wire end tied to a moving element goes to the
 * target that element's mover reports, and the vertex list is reshaped with WireReflow; a wire
 * whose ends follow exactly, or that is selected with no anchored end, shifts whole. Callers may
 * pass their own registry, otherwise one shared default registry is used.
 */
using Torlalia.App.Editing.Movers;
using Torlalia.App.Canvas;
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;

namespace Torlalia.App.Editing;

public static class MoveSelection
{
    /// <summary>
    /// Built once and shared by every call that passes no registry of its own.
    /// </summary>
    private static readonly ElementMoverRegistry DefaultMovers = ElementMoverRegistry.CreateDefault();
    /// <summary>
    /// Shifted wire ends closer than this to their targets count as landing on them, which absorbs
    /// floating-point rounding in the additions.
    /// </summary>
    private const double EndOnTargetToleranceMm = 1e-6;

    /// <summary>
    /// Returns null when no mover is registered for the element's exact runtime type.
    /// </summary>
    public static Point2D? AnchorOf(ElementBase element, ElementMoverRegistry? movers = null) =>
        (movers ?? DefaultMovers).For(element)?.AnchorOf(element);

    /// <summary>Whether a mover moves <paramref name="element"/>, i.e. whether <see cref="For"/> plans a move for it.</summary>
    public static bool Moves(ElementBase element, ElementMoverRegistry? movers = null) =>
        (movers ?? DefaultMovers).For(element) is not null;

    public static Plan For(
        PageContext ctx,
        IReadOnlySet<ElementId> selection,
        Point2D deltaMm,
        ElementMoverRegistry? movers = null)
    {
        var registry = movers ?? DefaultMovers;

        // Keyed by element id so that ClassifyEnd can find the moving element a wire end connects
        // to.
        var moving = new Dictionary<ElementId, MovingElement>();
        var moves = new List<IPlannedMove>();
        // Walking the page rather than the selection keeps moves in page order, and ignores
        // selected ids that are not on this page.
        foreach (var element in ctx.Page.Elements)
        {
            if (!selection.Contains(element.Id))
            {
                continue;
            }

            var mover = registry.For(element);
            if (mover is null)
            {
                continue;
            }

            moving[element.Id] = new MovingElement(element, mover);
            moves.Add(mover.Plan(element, deltaMm));
        }

        // This second pass must come after the first, since classifying an end needs the complete
        // map of moving elements.
        var routes = new List<WireRoute>();
        foreach (var element in ctx.Page.Elements)
        {
            if (element is not Wire wire)
            {
                continue;
            }

            var start = ClassifyEnd(ctx, wire.StartRef, moving, deltaMm);
            var end = ClassifyEnd(ctx, wire.EndRef, moving, deltaMm);

            // The rigid case is checked first, so a wire that qualifies is shifted unchanged and
            // never reflowed.
            if (TravelsRigidly(wire, selection, start, end, deltaMm))
            {
                routes.Add(new WireRoute(
                    wire.Id,
                    wire.Vertices.Select(v => v + deltaMm).ToList()));
                continue;
            }

            // Wires whose ends are only free or anchored are left out of the routes entirely, even
            // when the wire itself is selected.
            if (start.State != EndState.Moving && end.State != EndState.Moving)
            {
                continue;
            }

            // The vertices are copied into a new list, which DragEnd then changes in place.
            var route = wire.Vertices.ToList();
            if (start.State == EndState.Moving)
            {
                WireReflow.DragEnd(route, 0, start.Target);
            }

            if (end.State == EndState.Moving)
            {
                WireReflow.DragEnd(route, route.Count - 1, end.Target);
            }

            routes.Add(new WireRoute(wire.Id, route));
        }

        return new Plan(moves, routes);
    }

    private static EndClassification ClassifyEnd(
        PageContext ctx,
        ConnectionRef? reference,
        IReadOnlyDictionary<ElementId, MovingElement> moving,
        Point2D deltaMm)
    {
        // A null reference means the end connects to nothing.
        if (reference is not { } connection)
        {
            return new EndClassification(EndState.Free, default);
        }

        // Ends connected to elements that are not moving stay where they are.
        if (!moving.TryGetValue(connection.ElementId, out var mover))
        {
            return new EndClassification(EndState.Anchored, default);
        }

        // A mover may decline to carry an end, for example a junction end that names a pin; that
        // end is then held in place.
        if (mover.Mover.EndTarget(mover.Element, connection, ctx, deltaMm) is not { } target)
        {
            return new EndClassification(EndState.Anchored, default);
        }

        return new EndClassification(EndState.Moving, target);
    }

    /// <summary>
    /// For example, a selected wire with one free end and one moving end shifts whole. An
    /// unselected wire between two moving junctions also shifts whole, because both of its ends
    /// plus the offset land on their targets.
    /// </summary>
    private static bool TravelsRigidly(
        Wire wire,
        IReadOnlySet<ElementId> selection,
        EndClassification start,
        EndClassification end,
        Point2D deltaMm)
    {
        if (selection.Contains(wire.Id) &&
            start.State != EndState.Anchored &&
            end.State != EndState.Anchored)
        {
            return true;
        }

        // At least two vertices are required before the first and last vertices are compared with
        // their targets.
        return start.State == EndState.Moving &&
               end.State == EndState.Moving &&
               wire.Vertices.Count >= 2 &&
               IsOn(wire.Vertices[0] + deltaMm, start.Target) &&
               IsOn(wire.Vertices[^1] + deltaMm, end.Target);
    }

    private static bool IsOn(Point2D point, Point2D target) =>
        point.DistanceTo(target) <= EndOnTargetToleranceMm;

    private enum EndState { Free, Moving, Anchored }
    private readonly record struct MovingElement(ElementBase Element, IElementMover Mover);
    private readonly record struct EndClassification(EndState State, Point2D Target);
    public readonly record struct WireRoute(ElementId Id, IReadOnlyList<Point2D> Vertices);

    public readonly record struct Plan(IReadOnlyList<IPlannedMove> Moves, IReadOnlyList<WireRoute> Routes)
    {
        /// <summary>
        /// An empty plan has neither element moves nor wire routes.
        /// </summary>
        public bool IsEmpty => Moves.Count == 0 && Routes.Count == 0;
        public int MovedCount => Moves.Count;

        /// <summary>
        /// Filters by runtime type and builds a new list on each call, so each typed property below
        /// also allocates a fresh list.
        /// </summary>
        public IReadOnlyList<T> Of<T>() where T : IPlannedMove =>
            new List<T>(Moves.OfType<T>());

        public IReadOnlyList<PlacementChange> Placements => Of<PlacementChange>();
        public IReadOnlyList<JunctionMove> Junctions => Of<JunctionMove>();
        public IReadOnlyList<TextMove> Texts => Of<TextMove>();
        public IReadOnlyList<PageLinkMove> PageLinks => Of<PageLinkMove>();
    }
}
