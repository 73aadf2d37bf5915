/*
 * Replaces the project's PLC address pattern list as one undoable edit. Execute copies the current
 * patterns into an array, clears the mutable list and adds the new patterns in order. Undo swaps
 * the copy back in. Both publish a plc-address-patterns SettingsChanged.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class UpdatePlcAddressPatternsCommand : IEditCommand
{
    /// <summary>
    /// The field holds the caller's list itself, and each Execute reads it at that moment.
    /// </summary>
    private readonly IReadOnlyList<PlcAddressPattern> _newPatterns;
    private PlcAddressPattern[] _old = [];

    public UpdatePlcAddressPatternsCommand(IReadOnlyList<PlcAddressPattern> newPatterns)
    {
        _newPatterns = newPatterns;
    }

    public string Label => "Edit PLC address patterns";

    public void Execute(DocumentContext ctx)
    {
        var settings = ctx.Project.Settings;
        _old = settings.PlcAddressPatterns.ToArray();
        settings.PlcAddressPatternsMutable.Clear();
        settings.PlcAddressPatternsMutable.AddRange(_newPatterns);
        ctx.Changes.Publish(new SettingsChanged("plc-address-patterns"));
    }

    public void Undo(DocumentContext ctx)
    {
        var settings = ctx.Project.Settings;
        settings.PlcAddressPatternsMutable.Clear();
        settings.PlcAddressPatternsMutable.AddRange(_old);
        ctx.Changes.Publish(new SettingsChanged("plc-address-patterns"));
    }
}
