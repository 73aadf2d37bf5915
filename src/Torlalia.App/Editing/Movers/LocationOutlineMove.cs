/*
 * Records a planned move of a location outline; its target point is the X, Y corner of the new
 * bounds, and its command rewrites bounds and name together.
 */
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Movers;

public readonly record struct LocationOutlineMove(
    ElementId Id,
    Rect2D Bounds,
    string Name) : IPlannedMove
{
    public Point2D To => new(Bounds.X, Bounds.Y);
    public string Label => "Move location";
    public IEditCommand ToCommand(string label) => new EditLocationOutlineCommand(Id, Bounds, Name, label);
}
