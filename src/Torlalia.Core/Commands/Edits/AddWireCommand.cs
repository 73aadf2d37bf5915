/*
 * Draws one wire on a page from a vertex list and an optional connection reference at each end, as
 * an undoable edit that publishes ElementAdded or ElementRemoved.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

public sealed class AddWireCommand(
    PageId pageId,
    IEnumerable<Point2D> vertices,
    WireStyle style,
    ConnectionRef? startRef = null,
    ConnectionRef? endRef = null) : IEditCommand
{
    /// <summary>
    /// The vertex sequence goes straight into the Wire constructor. A null start or end reference
    /// leaves that end without a connection reference.
    /// </summary>
    private readonly Wire _wire = new(ElementId.New(), vertices, style)
    {
        StartRef = startRef,
        EndRef = endRef
    };

    public ElementId ElementId => _wire.Id;

    public string Label => "Draw wire";

    public void Execute(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Add(_wire);
        ctx.Changes.Publish(new ElementAdded(pageId, _wire.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        RequirePage(ctx).ElementsMutable.Remove(_wire);
        ctx.Changes.Publish(new ElementRemoved(pageId, _wire.Id));
    }

    /// <summary>
    /// Looks the page up on each call and throws if it is missing.
    /// </summary>
    private Page RequirePage(DocumentContext ctx) =>
        ctx.Project.FindPage(pageId) ?? throw new InvalidOperationException($"Page {pageId} not found.");
}
