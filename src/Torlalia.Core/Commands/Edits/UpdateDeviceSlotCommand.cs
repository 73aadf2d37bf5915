/*
 * Changes the label and description of one function slot on a device as one undoable edit. The
 * slot is found by its string id, and its record is replaced rather than edited in place. Execute
 * saves the whole old record and stores a copy with only the two fields changed. Undo stores the
 * saved record back.
 */
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class UpdateDeviceSlotCommand : IEditCommand
{
    private readonly DeviceId _deviceId;
    private readonly string _slotId;
    private readonly string _label;
    private readonly string _description;
    private FunctionSlot _old;

    public UpdateDeviceSlotCommand(DeviceId deviceId, string slotId, string label, string description)
    {
        _deviceId = deviceId;
        _slotId = slotId;
        _label = label;
        _description = description;
    }

    public string Label => "Edit slot " + _slotId;

    public void Execute(DocumentContext ctx)
    {
        (Device device, int index) = Require(ctx);
        _old = device.FunctionSlots[index];
        // The with expression copies every other field of the slot, including its Id, unchanged.
        device.FunctionSlotsMutable[index] = _old with { Label = _label, Description = _description };
        ctx.Changes.Publish(new DeviceModified(_deviceId, "slots"));
    }

    public void Undo(DocumentContext ctx)
    {
        (Device device, int index) = Require(ctx);
        device.FunctionSlotsMutable[index] = _old;
        ctx.Changes.Publish(new DeviceModified(_deviceId, "slots"));
    }

    private (Device Device, int Index) Require(DocumentContext ctx)
    {
        Device device = ctx.Project.FindDevice(_deviceId)
                        ?? throw new InvalidOperationException($"Device {_deviceId} not found.");
        // The index is found again in both Execute and Undo, so a slot that moved in the list
        // between them is still found by id.
        int index = device.FunctionSlotsMutable.FindIndex(s => s.Id == _slotId);
        return index >= 0
            ? (device, index)
            : throw new InvalidOperationException($"Device {device.Tag} has no slot '{_slotId}'.");
    }
}
