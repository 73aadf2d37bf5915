using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Creates a new <see cref="Plug"/> entity in the project's plug library.</summary>
/// <remarks>
/// A single undoable step — undo removes only the plug, never a symbol instance's pin assignment.
/// Assigning the new plug to a pin is a separate command (<see cref="AssignInstanceToPlugCommand"/>),
/// applied by the caller once the id is known.
/// </remarks>
public sealed class AddPlugCommand : IEditCommand
{
    private readonly Plug _plug;

    public AddPlugCommand(string tag, int pinCount, PlugGender gender = PlugGender.Unspecified)
    {
        // Validated in the constructor so an invalid plug never reaches the undo stack; the tag is
        // stored trimmed.
        ArgumentException.ThrowIfNullOrWhiteSpace(tag);
        // pinCount must be at least 1, matching the 1-based pin numbering that
        // AssignInstanceToPlugCommand enforces.
        ArgumentOutOfRangeException.ThrowIfLessThan(pinCount, 1, nameof(pinCount));
        _plug = new Plug(PlugId.New(), tag.Trim(), pinCount) { Gender = gender };
    }

    public PlugId PlugId => _plug.Id;

    public string Label => "Create plug " + _plug.Tag;

    public void Execute(DocumentContext ctx)
    {
        ctx.Project.PlugsMutable.Add(_plug);
        ctx.Changes.Publish(new PlugsChanged(_plug.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        // Pin bindings that name this plug are not cleared and keep its id.
        ctx.Project.PlugsMutable.Remove(_plug);
        ctx.Changes.Publish(new PlugsChanged(_plug.Id));
    }
}
