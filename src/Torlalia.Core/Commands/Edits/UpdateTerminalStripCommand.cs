/*
 * Changes one terminal strip's tag and location as an undoable step, keeping the same strip
 * object. Execute checks the new tag, saves the old tag and location, writes the new ones and
 * publishes TerminalStripsChanged. Undo writes the saved values back and publishes the same event.
 */
using System;
using System.Linq;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Updates a strip's tag and location without replacing its object identity.</summary>
public sealed class UpdateTerminalStripCommand : IEditCommand
{
    private readonly StripId _stripId;
    private readonly string _tag;
    private readonly string _location;
    private string _oldTag = null!;
    private string _oldLocation = null!;

    public UpdateTerminalStripCommand(StripId stripId, string tag, string location)
    {
        _stripId = stripId;
        _tag = tag;
        _location = location;
    }

    public string Label => "Edit strip " + _tag;

    public void Execute(DocumentContext ctx)
    {
        // The check runs before the lookup, so a null, empty or whitespace-only tag throws and
        // leaves both the strip and the saved fields untouched.
        ArgumentException.ThrowIfNullOrWhiteSpace(_tag, "tag");
        var strip = Require(ctx);
        _oldTag = strip.Tag;
        _oldLocation = strip.Location;
        // Only the tag is trimmed: " X1 " is stored as "X1", while the location is stored exactly
        // as given.
        strip.Tag = _tag.Trim();
        strip.Location = _location;
        ctx.Changes.Publish(new TerminalStripsChanged(_stripId));
    }

    public void Undo(DocumentContext ctx)
    {
        var strip = Require(ctx);
        strip.Tag = _oldTag;
        strip.Location = _oldLocation;
        ctx.Changes.Publish(new TerminalStripsChanged(_stripId));
    }

    private Devices.TerminalStrip Require(DocumentContext ctx) =>
        ctx.Project.TerminalStrips.FirstOrDefault(strip => strip.Id == _stripId)
        ?? throw new InvalidOperationException($"Terminal strip {_stripId} not found.");
}
