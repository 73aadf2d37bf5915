/*
 * Moves or re-places a symbol instance as one undoable edit. Execute finds the element through the
 * page that holds it, remembers its current Placement, assigns the new one and publishes a
 * placement ElementModified. Undo puts the remembered value back.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

public sealed class SetPlacementCommand : IEditCommand
{
    private readonly ElementId _elementId;
    private readonly Placement _newPlacement;
    private Placement _oldPlacement;

    public SetPlacementCommand(ElementId elementId, Placement newPlacement, string label = "Move")
    {
        _elementId = elementId;
        _newPlacement = newPlacement;
        Label = label;
    }

    public string Label { get; }

    public void Execute(DocumentContext ctx)
    {
        var symbol = Require(ctx);
        _oldPlacement = symbol.Placement;
        symbol.Placement = _newPlacement;
        ctx.Changes.Publish(new ElementModified(_elementId, "placement"));
    }

    public void Undo(DocumentContext ctx)
    {
        Require(ctx).Placement = _oldPlacement;
        ctx.Changes.Publish(new ElementModified(_elementId, "placement"));
    }

    /// <summary>
    /// Throws when no page holds the id or when the element found is not a SymbolInstance, so a
    /// wire or other element with this id is rejected.
    /// </summary>
    private SymbolInstance Require(DocumentContext ctx)
        => ctx.Project.PageOf(_elementId)?.FindElement(_elementId) as SymbolInstance
           ?? throw new InvalidOperationException($"Symbol instance {_elementId} not found.");
}
