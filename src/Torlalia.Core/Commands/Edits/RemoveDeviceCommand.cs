using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Removes a device from the library, clearing any <see cref="SymbolInstance.DeviceId"/> links
/// that pointed at it. Undo restores the device and every link it cleared, plus the slot id each
/// of those links carried.
/// </summary>
/// <remarks>
/// Mirrors <see cref="RemoveElementCommand"/>'s store-the-snapshot shape.
/// </remarks>
public sealed class RemoveDeviceCommand(DeviceId deviceId) : IEditCommand
{
    private Device? _removed;
    private int _index = -1;
    private readonly List<(ElementId Element, string? SlotId)> _unlinked = [];

    public string Label => "Remove device";

    public void Execute(DocumentContext ctx)
    {
        var device = ctx.Project.FindDevice(deviceId)
            ?? throw new InvalidOperationException($"Device {deviceId} not found.");
        _removed = device;
        // The position is saved so undo reinserts the device where it was, keeping device order
        // stable.
        _index = ctx.Project.DevicesMutable.IndexOf(device);

        // Cleared so a redo records only the links present at that moment, not those from an
        // earlier run.
        _unlinked.Clear();
        // Copied to a list first because the loop changes the very links that InstancesOf matches
        // on.
        foreach (var (_, instance) in ctx.Project.InstancesOf(deviceId).ToList())
        {
            _unlinked.Add((instance.Id, instance.FunctionSlotId));
            // Both fields are cleared so no instance keeps a slot id for a device that no longer
            // exists.
            instance.DeviceId = null;
            instance.FunctionSlotId = null;
            ctx.Changes.Publish(new ElementModified(instance.Id, "device-link"));
        }

        // Links are cleared before the device goes, so every link change is published while the
        // device still exists.
        ctx.Project.DevicesMutable.RemoveAt(_index);
        ctx.Changes.Publish(new DeviceRemoved(deviceId));
    }

    public void Undo(DocumentContext ctx)
    {
        // The device is reinserted before the links so listeners never see an instance pointing at
        // a missing device.
        ctx.Project.DevicesMutable.Insert(_index, _removed!);
        ctx.Changes.Publish(new DeviceAdded(deviceId));

        foreach (var (elementId, slotId) in _unlinked)
        {
            // An instance deleted since Execute is skipped instead of throwing, so the rest of the
            // links are still restored.
            if (ctx.Project.PageOf(elementId)?.FindElement(elementId) is SymbolInstance instance)
            {
                instance.DeviceId = deviceId;
                instance.FunctionSlotId = slotId;
                ctx.Changes.Publish(new ElementModified(elementId, "device-link"));
            }
        }
    }
}
