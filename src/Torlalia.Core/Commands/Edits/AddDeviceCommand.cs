/*
 * Creates one device object up front and adds it to, or removes it from, the project's device
 * list, publishing DeviceAdded or DeviceRemoved so listeners can refresh.
 */
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Creates a new <see cref="Device"/> in the project's device library.</summary>
public sealed class AddDeviceCommand : IEditCommand
{
    private readonly Device _device;

    public AddDeviceCommand(string tag, string classKey, IEnumerable<FunctionSlot>? slots = null)
    {
        // The id is fixed here, so redo after undo re-adds the same device under the id that
        // callers read from DeviceId.
        _device = new Device(DeviceId.New(), tag, classKey);
        // Slots are copied in before the device ever joins the project.
        if (slots is not null) _device.FunctionSlotsMutable.AddRange(slots);
    }

    public DeviceId DeviceId => _device.Id;

    public string Label => "Create device " + _device.Tag;

    public void Execute(DocumentContext ctx)
    {
        ctx.Project.DevicesMutable.Add(_device);
        ctx.Changes.Publish(new DeviceAdded(_device.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        ctx.Project.DevicesMutable.Remove(_device);
        ctx.Changes.Publish(new DeviceRemoved(_device.Id));
    }
}
