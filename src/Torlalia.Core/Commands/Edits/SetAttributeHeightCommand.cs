/*
 * Sets or clears the display height, in millimetres, of one attribute label on a symbol instance.
 * Execute validates the key and the height and saves the previous height, or null when none was
 * set. Apply then writes the value or removes the entry. Undo applies the saved value the same
 * way, so a label that had no override goes back to having none.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Resize one label on one instance (R34); null removes the override.
/// </summary>
public sealed class SetAttributeHeightCommand : IEditCommand
{
    private readonly ElementId _elementId;
    private readonly string _key;
    private readonly double? _heightMm;
    private readonly string _label;
    private double? _old;

    public SetAttributeHeightCommand(ElementId elementId, string key, double? heightMm, string label = "Resize label")
    {
        _elementId = elementId;
        _key = key;
        _heightMm = heightMm;
        _label = label;
    }

    public string Label => _label;

    public void Execute(DocumentContext ctx)
    {
        // Validation runs in Execute, not in the constructor, so a bad command can be built but
        // throws before it touches the instance.
        ArgumentException.ThrowIfNullOrWhiteSpace(_key, "key");
        // The pattern is false for null, so null passes through and means clear; zero and negative
        // heights throw.
        if (_heightMm is <= 0)
        {
            throw new ArgumentOutOfRangeException("heightMm", "A label height must be positive millimetres.");
        }

        var instance = Require(ctx);
        _old = instance.AttributeHeights.TryGetValue(_key, out var previous) ? previous : null;
        Apply(instance, _heightMm);
        ctx.Changes.Publish(new ElementModified(_elementId, "attributes"));
    }

    public void Undo(DocumentContext ctx)
    {
        Apply(Require(ctx), _old);
        ctx.Changes.Publish(new ElementModified(_elementId, "attributes"));
    }

    private void Apply(SymbolInstance instance, double? value)
    {
        if (value is { } set)
        {
            // Indexer assignment adds the key or overwrites its height.
            instance.AttributeHeightsMutable[_key] = set;
            return;
        }
        instance.AttributeHeightsMutable.Remove(_key);
    }

    private SymbolInstance Require(DocumentContext ctx)
    {
        return ctx.Project.PageOf(_elementId)?.FindElement(_elementId) as SymbolInstance
            ?? throw new InvalidOperationException($"Symbol instance {_elementId} not found.");
    }
}
