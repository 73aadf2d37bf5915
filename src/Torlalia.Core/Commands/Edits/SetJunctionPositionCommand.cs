/*
 * Moves a junction element to a new point and stores its previous position for Undo. Require finds
 * the junction through its page and throws when the id is missing or belongs to another element
 * type. Both directions publish ElementModified with the "position" aspect.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Move a junction dot (spec §3.3.1 — the circle can be moved freely to improve clarity).
/// </summary>
public sealed class SetJunctionPositionCommand : IEditCommand
{
    private readonly ElementId _junctionId;
    private readonly Point2D _newPosition;
    private readonly string _label;
    private Point2D _oldPosition;

    public SetJunctionPositionCommand(ElementId junctionId, Point2D newPosition, string label = "Move junction")
    {
        _junctionId = junctionId;
        _newPosition = newPosition;
        _label = label;
    }

    public string Label => _label;

    public void Execute(DocumentContext ctx)
    {
        var junction = Require(ctx);
        // Saved on every Execute, so a redo after undo records the position current at that time.
        _oldPosition = junction.Position;
        junction.Position = _newPosition;
        ctx.Changes.Publish(new ElementModified(_junctionId, "position"));
    }

    public void Undo(DocumentContext ctx)
    {
        Require(ctx).Position = _oldPosition;
        ctx.Changes.Publish(new ElementModified(_junctionId, "position"));
    }

    private Junction Require(DocumentContext ctx)
    {
        // The as Junction cast means an element of another type with this id counts as not found.
        return ctx.Project.PageOf(_junctionId)?.FindElement(_junctionId) as Junction
            ?? throw new InvalidOperationException($"Junction {_junctionId} not found.");
    }
}
