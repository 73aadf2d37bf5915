/*
 * Replaces the project's device class list as one undoable edit. Execute copies the current list
 * into an array, clears the mutable list and adds the new classes in order. Undo clears the list
 * again and re-adds the copy. Both publish a device-classes SettingsChanged.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class UpdateDeviceClassesCommand : IEditCommand
{
    private readonly IReadOnlyList<DeviceClass> _newClasses;
    private DeviceClass[] _oldClasses = [];

    public UpdateDeviceClassesCommand(IReadOnlyList<DeviceClass> newClasses)
    {
        _newClasses = newClasses;
    }

    public string Label => "Edit device classes";

    public void Execute(DocumentContext ctx)
    {
        var settings = ctx.Project.Settings;
        _oldClasses = settings.DeviceClasses.ToArray();
        settings.DeviceClassesMutable.Clear();
        settings.DeviceClassesMutable.AddRange(_newClasses);
        ctx.Changes.Publish(new SettingsChanged("device-classes"));
    }

    public void Undo(DocumentContext ctx)
    {
        var settings = ctx.Project.Settings;
        settings.DeviceClassesMutable.Clear();
        settings.DeviceClassesMutable.AddRange(_oldClasses);
        ctx.Changes.Publish(new SettingsChanged("device-classes"));
    }
}
