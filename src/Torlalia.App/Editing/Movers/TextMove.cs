/*
 * Holds a text element's new position plus its text, height and rotation, since the edit command
 * it builds rewrites all of those together.
 */
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Movers;

public readonly record struct TextMove(
    ElementId Id,
    Point2D To,
    string Text,
    double HeightMm,
    int RotationSteps) : IPlannedMove
{
    public string Label => "Move text";

    public IEditCommand ToCommand(string label) =>
        new EditTextCommand(Id, Text, To, HeightMm, RotationSteps, label);
}
