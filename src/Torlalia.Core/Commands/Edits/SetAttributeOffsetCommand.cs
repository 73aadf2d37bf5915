/*
 * Sets or clears the position offset of one attribute label on a symbol instance, using the same
 * save-then-apply steps as the height command. Execute checks the key, records the existing offset
 * or null, and Apply stores the new point or removes the entry. Undo reapplies the recorded value,
 * which restores the absence of an override when there was none.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Move one label on one instance off the default rule spot (R34) — the twin of <see cref="SetAttributeHeightCommand"/>.
/// </summary>
public sealed class SetAttributeOffsetCommand : IEditCommand
{
    private readonly ElementId _elementId;
    private readonly string _key;
    private readonly Point2D? _offset;
    private readonly string _label;
    private Point2D? _old;

    public SetAttributeOffsetCommand(ElementId elementId, string key, Point2D? offset, string label = "Move label")
    {
        _elementId = elementId;
        _key = key;
        _offset = offset;
        _label = label;
    }

    public string Label => _label;

    public void Execute(DocumentContext ctx)
    {
        // A null, empty or whitespace key throws before the instance is looked up; unlike the
        // height command, there is no range check on the point.
        ArgumentException.ThrowIfNullOrWhiteSpace(_key, "key");
        var instance = Require(ctx);
        // Null here means no override existed, and Apply turns it back into a removal on Undo.
        _old = instance.AttributeOffsets.TryGetValue(_key, out var previous) ? previous : null;
        Apply(instance, _offset);
        ctx.Changes.Publish(new ElementModified(_elementId, "attributes"));
    }

    public void Undo(DocumentContext ctx)
    {
        Apply(Require(ctx), _old);
        ctx.Changes.Publish(new ElementModified(_elementId, "attributes"));
    }

    private void Apply(SymbolInstance instance, Point2D? value)
    {
        if (value is { } set)
        {
            // Adds the key or replaces its previous offset.
            instance.AttributeOffsetsMutable[_key] = set;
            return;
        }
        instance.AttributeOffsetsMutable.Remove(_key);
    }

    private SymbolInstance Require(DocumentContext ctx)
    {
        return ctx.Project.PageOf(_elementId)?.FindElement(_elementId) as SymbolInstance
            ?? throw new InvalidOperationException($"Symbol instance {_elementId} not found.");
    }
}
