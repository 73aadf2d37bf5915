/*
 * Removes one plug from the project's plug list and remembers it with its index, so Undo can put
 * the same object back in place; both directions publish PlugsChanged for that plug id.
 */
using System;
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class RemovePlugCommand : IEditCommand
{
    private readonly PlugId _id;
    private Plug? _removed;
    private int _index;

    public RemovePlugCommand(PlugId plugId) => _id = plugId;

    public string Label => "Delete plug";

    public void Execute(DocumentContext ctx)
    {
        var plugs = ctx.Project.PlugsMutable;
        // An unknown id throws before anything is changed or recorded.
        _index = plugs.FindIndex(p => p.Id == _id);
        if (_index < 0)
        {
            throw new InvalidOperationException($"Plug {_id} not found.");
        }

        _removed = plugs[_index];
        plugs.RemoveAt(_index);
        ctx.Changes.Publish(new PlugsChanged(_id));
    }

    public void Undo(DocumentContext ctx)
    {
        var plugs = ctx.Project.PlugsMutable;
        // Clamped to the current count so the insert cannot go past the end of the list.
        plugs.Insert(Math.Min(_index, plugs.Count), _removed!);
        ctx.Changes.Publish(new PlugsChanged(_id));
    }
}
