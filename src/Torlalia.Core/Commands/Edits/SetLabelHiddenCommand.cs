/*
 * Hides or shows one attribute label on a symbol instance by adding its key to, or removing it
 * from, the instance's hidden-label set. Execute records whether the key was already hidden, and
 * Apply sets the requested state. Undo applies the recorded state, so hiding a label that was
 * already hidden undoes to still hidden.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Show or hide one attribute label on one instance (R34.4) — the per-instance twin of the
/// profile's ShowAttribute rule, undoable as its own command.
/// </summary>
public sealed class SetLabelHiddenCommand : IEditCommand
{
    private readonly ElementId _elementId;
    private readonly string _key;
    private readonly bool _hidden;
    private bool _wasHidden;

    public SetLabelHiddenCommand(ElementId elementId, string key, bool hidden)
    {
        _elementId = elementId;
        _key = key;
        _hidden = hidden;
    }

    public string Label => _hidden ? "Hide " + _key : "Show " + _key;

    public void Execute(DocumentContext ctx)
    {
        var instance = Require(ctx);
        // Membership is recorded instead of flipped, so Execute and Undo each set a definite state
        // however often they are repeated.
        _wasHidden = instance.HiddenLabelsMutable.Contains(_key);
        Apply(instance, _hidden);
        // This "labels" aspect differs from the "attributes" aspect that the value, height and
        // offset edits publish.
        ctx.Changes.Publish(new ElementModified(_elementId, "labels"));
    }

    public void Undo(DocumentContext ctx)
    {
        Apply(Require(ctx), _wasHidden);
        ctx.Changes.Publish(new ElementModified(_elementId, "labels"));
    }

    private void Apply(SymbolInstance instance, bool value)
    {
        if (value)
        {
            instance.HiddenLabelsMutable.Add(_key);
            return;
        }
        instance.HiddenLabelsMutable.Remove(_key);
    }

    private SymbolInstance Require(DocumentContext ctx)
    {
        return ctx.Project.PageOf(_elementId)?.FindElement(_elementId) as SymbolInstance
            ?? throw new InvalidOperationException($"Symbol instance {_elementId} not found.");
    }
}
