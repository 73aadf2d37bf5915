/*
 * Moves one end of a wire as one undoable edit, changing both its connection reference and the
 * matching vertex. With the start flag set, the end is the first vertex and StartRef; otherwise it
 * is the last vertex and EndRef. Execute saves both old values before writing and Undo puts them
 * back. Each publishes an ends ElementModified.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

public sealed class SetWireEndCommand : IEditCommand
{
    private readonly ElementId _wireId;
    private readonly bool _atStart;
    private readonly ConnectionRef? _newRef;
    private readonly Point2D _newVertex;

    private ConnectionRef? _oldRef;
    private Point2D _oldVertex;

    public SetWireEndCommand(ElementId wireId, bool atStart, ConnectionRef? newRef, Point2D newVertex,
        string label = "Reconnect wire")
    {
        _wireId = wireId;
        _atStart = atStart;
        _newRef = newRef;
        _newVertex = newVertex;
        Label = label;
    }

    public string Label { get; }

    public void Execute(DocumentContext ctx)
    {
        Wire wire = Require(ctx);
        // The index comes from the current vertex count; for a wire with 4 vertices the end index
        // is 3. Undo works it out again, so it relies on the vertex count being the same as it was
        // at Execute.
        int i = _atStart ? 0 : wire.Vertices.Count - 1;
        _oldRef = _atStart ? wire.StartRef : wire.EndRef;
        _oldVertex = wire.Vertices[i];
        if (_atStart)
        {
            wire.StartRef = _newRef;
        }
        else
        {
            wire.EndRef = _newRef;
        }

        wire.VerticesMutable[i] = _newVertex;
        ctx.Changes.Publish(new ElementModified(_wireId, "ends"));
    }

    public void Undo(DocumentContext ctx)
    {
        Wire wire = Require(ctx);
        int i = _atStart ? 0 : wire.Vertices.Count - 1;
        if (_atStart)
        {
            wire.StartRef = _oldRef;
        }
        else
        {
            wire.EndRef = _oldRef;
        }

        wire.VerticesMutable[i] = _oldVertex;
        ctx.Changes.Publish(new ElementModified(_wireId, "ends"));
    }

    private Wire Require(DocumentContext ctx)
        => ctx.Project.PageOf(_wireId)?.FindElement(_wireId) as Wire
           ?? throw new InvalidOperationException($"Wire {_wireId} not found.");
}
