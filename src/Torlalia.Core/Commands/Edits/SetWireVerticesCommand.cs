/*
 * Replaces a wire's whole vertex route as one undoable edit. Execute rejects routes with fewer
 * than two points, copies the current vertices into an array, then clears the mutable list and
 * fills it from the new route. Undo refills the list from the copy. Both publish a vertices
 * ElementModified.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

public sealed class SetWireVerticesCommand : IEditCommand
{
    private readonly ElementId _wireId;
    private readonly IReadOnlyList<Point2D> _newVertices;

    private Point2D[] _oldVertices = [];

    public SetWireVerticesCommand(ElementId wireId, IReadOnlyList<Point2D> newVertices,
        string label = "Route wire")
    {
        _wireId = wireId;
        _newVertices = newVertices;
        Label = label;
    }

    public string Label { get; }

    public void Execute(DocumentContext ctx)
    {
        // This check runs before the wire is touched, so a one-point route throws and leaves both
        // the wire and the saved copy unchanged.
        if (_newVertices.Count < 2)
        {
            throw new InvalidOperationException("A wire needs at least 2 vertices.");
        }

        Wire wire = Require(ctx);
        _oldVertices = wire.Vertices.ToArray();
        wire.VerticesMutable.Clear();
        wire.VerticesMutable.AddRange(_newVertices);
        ctx.Changes.Publish(new ElementModified(_wireId, "vertices"));
    }

    public void Undo(DocumentContext ctx)
    {
        Wire wire = Require(ctx);
        wire.VerticesMutable.Clear();
        wire.VerticesMutable.AddRange(_oldVertices);
        ctx.Changes.Publish(new ElementModified(_wireId, "vertices"));
    }

    private Wire Require(DocumentContext ctx)
        => ctx.Project.PageOf(_wireId)?.FindElement(_wireId) as Wire
           ?? throw new InvalidOperationException($"Wire {_wireId} not found.");
}
