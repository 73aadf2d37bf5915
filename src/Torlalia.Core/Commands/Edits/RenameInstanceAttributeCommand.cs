/*
 * Renames one attribute override key on a symbol instance, and Execute and Undo share Swap with
 * the two keys in opposite order. Swap finds the position of the key being renamed in the ordered
 * override list. It refuses when that key is missing or the target key is already taken. It then
 * removes the entry and reinserts it at the same index under the new key, so the value and its
 * place in the order are kept.
 */
using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Rename an attribute KEY on one instance (R31.2 — the per-instance schema), keeping its value and its
/// position in the list. Colliding with an existing key is refused.
/// </summary>
public sealed class RenameInstanceAttributeCommand : IEditCommand
{
    private readonly ElementId _elementId;
    private readonly string _oldKey;
    private readonly string _newKey;

    public RenameInstanceAttributeCommand(ElementId elementId, string oldKey, string newKey)
    {
        _elementId = elementId;
        _oldKey = oldKey;
        _newKey = newKey;
    }

    public string Label => "Rename " + _oldKey + " to " + _newKey;

    public void Execute(DocumentContext ctx) => Swap(ctx, _oldKey, _newKey);

    public void Undo(DocumentContext ctx) => Swap(ctx, _newKey, _oldKey);

    private void Swap(DocumentContext ctx, string from, string to)
    {
        var overrides = Require(ctx).AttributeOverridesMutable;
        // IndexOf and Insert work by position: with keys A,B,C, renaming B to X gives A,X,C.
        var index = overrides.IndexOf(from);
        if (index < 0)
        {
            throw new InvalidOperationException($"Attribute '{from}' not found on {_elementId}.");
        }
        // Checked before any change, so a refused rename leaves the list untouched; renaming a key
        // to itself also lands here and throws.
        if (overrides.ContainsKey(to))
        {
            throw new InvalidOperationException($"Attribute '{to}' already exists on {_elementId}.");
        }
        var value = overrides[from];
        overrides.RemoveAt(index);
        overrides.Insert(index, to, value);
        ctx.Changes.Publish(new ElementModified(_elementId, "attributes"));
    }

    private SymbolInstance Require(DocumentContext ctx)
    {
        // Finds the owning page first, then the element; an element that is not a SymbolInstance
        // counts as not found.
        return ctx.Project.PageOf(_elementId)?.FindElement(_elementId) as SymbolInstance
            ?? throw new InvalidOperationException($"Symbol instance {_elementId} not found.");
    }
}
