/*
 * Sets, replaces or removes one attribute override on a symbol instance and records the key's old
 * position and value so that Undo can restore both. A null new value removes the key if it is
 * present; otherwise the indexer adds or overwrites it. Undo picks one of three cases: the key was
 * absent before, the key still exists, or Execute removed it and it must go back to its old index.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Set one attribute on one instance (R05) — a per-instance override on top of the schema default;
/// null removes the override.
/// </summary>
public sealed class SetInstanceAttributeCommand : IEditCommand
{
    private readonly ElementId _elementId;
    private readonly string _key;
    private readonly string? _newValue;
    private string? _oldValue;
    /// <summary>
    /// -1 means the key was absent when Execute ran.
    /// </summary>
    private int _oldIndex = -1;

    public SetInstanceAttributeCommand(ElementId elementId, string key, string? newValue)
    {
        _elementId = elementId;
        _key = key;
        _newValue = newValue;
    }

    public string Label => "Set " + _key;

    public void Execute(DocumentContext ctx)
    {
        var overrides = Require(ctx).AttributeOverridesMutable;
        _oldIndex = overrides.IndexOf(_key);
        // Read only when the key is present, so _oldValue is null whenever the key was absent.
        _oldValue = _oldIndex >= 0 ? overrides[_key] : null;
        if (_newValue == null)
        {
            if (_oldIndex >= 0)
            {
                overrides.RemoveAt(_oldIndex);
            }
        }
        else
        {
            overrides[_key] = _newValue;
        }
        ctx.Changes.Publish(new ElementModified(_elementId, "attributes"));
    }

    public void Undo(DocumentContext ctx)
    {
        var overrides = Require(ctx).AttributeOverridesMutable;
        // The key was absent before, so Undo drops whatever Execute added.
        if (_oldIndex < 0)
        {
            overrides.Remove(_key);
        }
        else if (overrides.ContainsKey(_key))
        {
            overrides[_key] = _oldValue!;
        }
        else
        {
            // Reached when Execute removed an existing override; reinserting at _oldIndex restores
            // its slot, so A,B,C with B removed becomes A,C and then A,B,C again.
            overrides.Insert(_oldIndex, _key, _oldValue!);
        }
        ctx.Changes.Publish(new ElementModified(_elementId, "attributes"));
    }

    private SymbolInstance Require(DocumentContext ctx)
    {
        return ctx.Project.PageOf(_elementId)?.FindElement(_elementId) as SymbolInstance
            ?? throw new System.InvalidOperationException($"Symbol instance {_elementId} not found.");
    }
}
