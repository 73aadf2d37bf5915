/*
 * Replaces the tag of one device found through the project's device lookup and saves the previous
 * tag for Undo; both steps publish DeviceModified with the "tag" aspect.
 */
using System;
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Change a device's tag (the user-facing name such as -K3): on the device model, so every
/// cross-reference follows.
/// </summary>
public sealed class RenameDeviceCommand : IEditCommand
{
    private readonly DeviceId _deviceId;
    private readonly string _newTag;
    private string? _oldTag;

    public RenameDeviceCommand(DeviceId deviceId, string newTag)
    {
        _deviceId = deviceId;
        _newTag = newTag;
    }

    public string Label => "Rename to " + _newTag;

    public void Execute(DocumentContext ctx)
    {
        // Looked up afresh on each call rather than cached, so Undo acts on whatever device the
        // project holds for this id and throws if none is found.
        var device = ctx.Project.FindDevice(_deviceId)
            ?? throw new InvalidOperationException($"Device {_deviceId} not found.");
        // Captured on every Execute, so a redo after undo re-reads the tag current at that moment.
        _oldTag = device.Tag;
        device.Tag = _newTag;
        ctx.Changes.Publish(new DeviceModified(_deviceId, "tag"));
    }

    public void Undo(DocumentContext ctx)
    {
        var device = ctx.Project.FindDevice(_deviceId)
            ?? throw new InvalidOperationException($"Device {_deviceId} not found.");
        device.Tag = _oldTag!;
        ctx.Changes.Publish(new DeviceModified(_deviceId, "tag"));
    }
}
