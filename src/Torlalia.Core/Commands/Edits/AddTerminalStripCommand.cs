using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Creates a new <see cref="TerminalStrip"/> in the project's terminal-strip library.</summary>
/// <remarks>
/// Each library entry owns its pins via <see cref="TerminalStrip.Terminals"/> — this command adds
/// one whole entry. Adding a pin to an existing entry is a separate <see cref="AddTerminalCommand"/>.
/// </remarks>
public sealed class AddTerminalStripCommand(string tag, string location = "") : IEditCommand
{
    /// <summary>
    /// An empty location string is the default when none is given.
    /// </summary>
    private readonly TerminalStrip _strip = new(StripId.New(), tag) { Location = location };

    public StripId StripId => _strip.Id;

    public string Label => "Create strip " + _strip.Tag;

    public void Execute(DocumentContext ctx)
    {
        ctx.Project.TerminalStripsMutable.Add(_strip);
        ctx.Changes.Publish(new TerminalStripsChanged(_strip.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        // Removing the strip takes its terminals with it; terminal bindings that refer to it are
        // left as they are.
        ctx.Project.TerminalStripsMutable.Remove(_strip);
        ctx.Changes.Publish(new TerminalStripsChanged(_strip.Id));
    }
}
