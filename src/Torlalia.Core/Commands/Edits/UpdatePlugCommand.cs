/*
 * Execute checks the input, saves the plug's tag, gender and pin count, writes the new values and
 * publishes PlugsChanged for the plug. Undo writes the saved values back.
 */
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Rename a plug/socket identifier, and/or change its gender or pin count.</summary>
public sealed class UpdatePlugCommand : IEditCommand
{
    private readonly PlugId _plugId;
    private readonly string _tag;
    private readonly PlugGender _gender;
    private readonly int _pinCount;
    private string _oldTag = "";
    private PlugGender _oldGender;
    private int _oldPinCount;

    public UpdatePlugCommand(PlugId plugId, string tag, PlugGender gender, int pinCount)
    {
        _plugId = plugId;
        _tag = tag;
        _gender = gender;
        _pinCount = pinCount;
    }

    public string Label => "Edit plug " + _tag;

    public void Execute(DocumentContext ctx)
    {
        // These checks run before the plug is looked up or changed. A blank tag, or a pin count
        // below 1 such as 0, throws and leaves the plug as it was.
        ArgumentException.ThrowIfNullOrWhiteSpace(_tag, "tag");
        ArgumentOutOfRangeException.ThrowIfLessThan(_pinCount, 1, "pinCount");
        Plug plug = Require(ctx);
        _oldTag = plug.Tag;
        _oldGender = plug.Gender;
        _oldPinCount = plug.PinCount;
        // The tag is trimmed when stored, but Label uses the untrimmed value.
        plug.Tag = _tag.Trim();
        plug.Gender = _gender;
        plug.PinCount = _pinCount;
        ctx.Changes.Publish(new PlugsChanged(_plugId));
    }

    public void Undo(DocumentContext ctx)
    {
        Plug plug = Require(ctx);
        plug.Tag = _oldTag;
        plug.Gender = _oldGender;
        plug.PinCount = _oldPinCount;
        ctx.Changes.Publish(new PlugsChanged(_plugId));
    }

    private Plug Require(DocumentContext ctx)
        => ctx.Project.FindPlug(_plugId) ?? throw new InvalidOperationException($"Plug {_plugId} not found.");
}
