/*
 * Moves junction points. A planned move is a JunctionMove to the current position plus the offset,
 * which becomes a SetJunctionPositionCommand. For example, a junction at (10, 5) dragged by (2,
 * -1) is planned to (12, 4).
 */
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Movers;

public sealed class JunctionMover : IElementMover
{
    public Type ElementType => typeof(Junction);

    public Point2D AnchorOf(ElementBase element) => ((Junction)element).Position;

    public IPlannedMove Plan(ElementBase element, Point2D deltaMm)
    {
        var junction = (Junction)element;
        return new JunctionMove(element.Id, junction.Position + deltaMm);
    }

    public Point2D? EndTarget(ElementBase element, ConnectionRef reference, PageContext ctx, Point2D deltaMm)
    {
        // An end that names a pin is not carried along, and MoveSelection then treats it as
        // anchored.
        if (reference.PinId is not null)
        {
            return null;
        }

        return ((Junction)element).Position + deltaMm;
    }
}

public readonly record struct JunctionMove(ElementId Id, Point2D To) : IPlannedMove
{
    public string Label => "Move junction";

    public IEditCommand ToCommand(string label) =>
        new SetJunctionPositionCommand(Id, To, label);
}
