/*
 * Swaps the whole wire-type list and the default type id in the project settings as one undoable
 * step. Execute copies the current list into an array and saves the default id. It then clears the
 * mutable list, adds the new types and sets the new default. Undo repeats the clear-and-add with
 * the saved array. Both publish SettingsChanged with the key "wire-types".
 */
using System.Collections.Generic;
using System.Linq;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Replaces the project's wire-type registry and the default-wire-type id in one undoable
/// step.
/// </summary>
public sealed class UpdateWireTypesCommand : IEditCommand
{
    private readonly IReadOnlyList<WireType> _newTypes;
    private readonly string _newDefaultTypeId;
    private WireType[] _oldTypes = null!;
    private string _oldDefaultId = null!;

    public UpdateWireTypesCommand(IReadOnlyList<WireType> newTypes, string newDefaultTypeId)
    {
        _newTypes = newTypes;
        _newDefaultTypeId = newDefaultTypeId;
    }

    public string Label => "Edit wire types";

    public void Execute(DocumentContext ctx)
    {
        var settings = ctx.Project.Settings;
        // ToArray takes a copy, so clearing the live list below does not empty the saved one.
        _oldTypes = settings.WireTypes.ToArray();
        _oldDefaultId = settings.DefaultWireTypeId;

        settings.WireTypesMutable.Clear();
        settings.WireTypesMutable.AddRange(_newTypes);
        settings.DefaultWireTypeId = _newDefaultTypeId;

        ctx.Changes.Publish(new SettingsChanged("wire-types"));
    }

    public void Undo(DocumentContext ctx)
    {
        var settings = ctx.Project.Settings;
        settings.WireTypesMutable.Clear();
        settings.WireTypesMutable.AddRange(_oldTypes);
        settings.DefaultWireTypeId = _oldDefaultId;
        ctx.Changes.Publish(new SettingsChanged("wire-types"));
    }
}
