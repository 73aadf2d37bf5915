using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Links a symbol instance to a device by setting or clearing the instance's
/// <see cref="SymbolInstance.DeviceId"/> and <see cref="SymbolInstance.FunctionSlotId"/>.
/// </summary>
/// <remarks>
/// Passing <c>deviceId = null</c> clears the device link — "unlink". This command does not validate
/// the slot id.
/// </remarks>
public sealed class AssignInstanceToDeviceCommand(ElementId elementId, DeviceId? deviceId,
    string? functionSlotId) : IEditCommand
{
    private DeviceId? _oldDeviceId;
    private string? _oldSlotId;

    public string Label => "Link to device";

    public void Execute(DocumentContext ctx)
    {
        var instance = Require(ctx);
        // The previous link is captured on every Execute, so redo after undo records the state it
        // is actually overwriting.
        _oldDeviceId = instance.DeviceId;
        _oldSlotId = instance.FunctionSlotId;
        // A null deviceId unlinks; the slot id is still written as passed, so a caller should pass
        // null with it to clear both.
        instance.DeviceId = deviceId;
        instance.FunctionSlotId = functionSlotId;
        ctx.Changes.Publish(new ElementModified(elementId, "device-link"));
    }

    public void Undo(DocumentContext ctx)
    {
        var instance = Require(ctx);
        // Restores both fields together so device and slot never end up from different states.
        instance.DeviceId = _oldDeviceId;
        instance.FunctionSlotId = _oldSlotId;
        ctx.Changes.Publish(new ElementModified(elementId, "device-link"));
    }

    private SymbolInstance Require(DocumentContext ctx) =>
        (ctx.Project.PageOf(elementId)?.FindElement(elementId) as SymbolInstance)
        ?? throw new InvalidOperationException($"Symbol instance {elementId} not found.");
}
