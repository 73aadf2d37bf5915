using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Movers;

/// <summary>
/// Set a symbol instance's placement. Carries the whole transform rather than
/// a bare point: a move cannot lose the symbol's rotation, and an arrow key
/// does not discard an offset it does not know about.
/// </summary>
public readonly record struct PlacementChange(
    ElementId Id,
    Placement To) : IPlannedMove
{
    /// <summary>
    /// Exposes just the placement point to callers that only need a target point.
    /// </summary>
    Point2D IPlannedMove.To => To.At;
    public string Label => "Move symbol";
    public IEditCommand ToCommand(string label) => new SetPlacementCommand(Id, To, label);
}
