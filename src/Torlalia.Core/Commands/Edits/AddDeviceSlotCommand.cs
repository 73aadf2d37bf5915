using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Inserts a new <see cref="FunctionSlot"/> into a device's slot list.</summary>
/// <remarks>
/// Rejects a colliding slot id up front rather than letting two slots share one.
/// </remarks>
public sealed class AddDeviceSlotCommand(DeviceId deviceId, FunctionSlot slot) : IEditCommand
{
    public string Label => "Add " + slot.Label + " to device";

    public void Execute(DocumentContext ctx)
    {
        var device = Require(ctx);
        // A duplicate slot id throws before anything changes, so a failed Execute leaves the
        // device untouched.
        if (device.FindSlot(slot.Id) is not null)
            throw new InvalidOperationException($"Device {device.Tag} already has a slot '{slot.Id}'.");
        device.FunctionSlotsMutable.Add(slot);
        ctx.Changes.Publish(new DeviceModified(deviceId, "slots"));
    }

    public void Undo(DocumentContext ctx)
    {
        // Removes every slot with this id; Execute rejected duplicates, so this is normally the
        // one slot it added.
        Require(ctx).FunctionSlotsMutable.RemoveAll(s => s.Id == slot.Id);
        ctx.Changes.Publish(new DeviceModified(deviceId, "slots"));
    }

    /// <summary>
    /// Throws if the device was removed after this command ran, rather than silently skipping the
    /// undo.
    /// </summary>
    private Device Require(DocumentContext ctx) =>
        ctx.Project.FindDevice(deviceId) ?? throw new InvalidOperationException($"Device {deviceId} not found.");
}
