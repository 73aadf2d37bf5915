using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Movers;

/// <summary>
/// A move a mover has planned for one element — the tool applies it and commits it as a command.
/// </summary>
public interface IPlannedMove
{
    /// <summary>The element this move acts on.</summary>
    ElementId Id { get; }

    /// <summary>Where this element stands once the move is applied.</summary>
    Point2D To { get; }

    /// <summary>What the Edit menu names the move — Move Instance, and the like.</summary>
    string Label { get; }

    /// <summary>
    /// The committed command for this plan, carrying <paramref name="label"/>.
    /// </summary>
    IEditCommand ToCommand(string label);
}
