/*
 * Records a connector's planned new position; the command it builds sets that position under the
 * label passed in, not the Label property.
 */
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Movers;

public readonly record struct PageLinkMove(
    ElementId Id,
    Point2D To) : IPlannedMove
{
    public string Label => "Move connector";
    public IEditCommand ToCommand(string label) => new SetPageLinkPositionCommand(Id, To, label);
}
