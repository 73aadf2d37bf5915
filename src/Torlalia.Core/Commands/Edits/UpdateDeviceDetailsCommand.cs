/*
 * Edits a device's description, function and location together as one undoable edit. Execute looks
 * the device up by id, saves the three current strings, writes the new ones and publishes a
 * details DeviceModified. Undo writes the saved strings back with the same event. The new values
 * are stored exactly as given, with no trimming or checks.
 */
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class UpdateDeviceDetailsCommand : IEditCommand
{
    private readonly DeviceId _deviceId;
    private readonly string _description;
    private readonly string _function;
    private readonly string _location;
    /// <summary>
    /// These start empty and only hold real values after Execute; an Undo run first would set all
    /// three fields to empty strings.
    /// </summary>
    private string _oldDescription = "";
    private string _oldFunction = "";
    private string _oldLocation = "";

    public UpdateDeviceDetailsCommand(DeviceId deviceId, string description, string function, string location)
    {
        _deviceId = deviceId;
        _description = description;
        _function = function;
        _location = location;
    }

    public string Label => "Edit device details";

    public void Execute(DocumentContext ctx)
    {
        Device device = Require(ctx);
        _oldDescription = device.Description;
        _oldFunction = device.Function;
        _oldLocation = device.Location;
        device.Description = _description;
        device.Function = _function;
        device.Location = _location;
        ctx.Changes.Publish(new DeviceModified(_deviceId, "details"));
    }

    public void Undo(DocumentContext ctx)
    {
        Device device = Require(ctx);
        device.Description = _oldDescription;
        device.Function = _oldFunction;
        device.Location = _oldLocation;
        ctx.Changes.Publish(new DeviceModified(_deviceId, "details"));
    }

    private Device Require(DocumentContext ctx)
        => ctx.Project.FindDevice(_deviceId) ?? throw new InvalidOperationException($"Device {_deviceId} not found.");
}
