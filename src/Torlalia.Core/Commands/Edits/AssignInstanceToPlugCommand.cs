using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Assigns a symbol instance to a plug pin, or clears the assignment. The whole
/// <see cref="SymbolInstance.Plug"/> binding is replaced as one unit.
/// </summary>
/// <remarks>
/// <c>newBinding = null</c> clears the assignment. Pin numbers below 1 are rejected; there is no
/// pin-count validation here, and the command does not check that the referenced plug exists.
/// </remarks>
public sealed class AssignInstanceToPlugCommand(ElementId elementId, PlugBinding? newBinding) : IEditCommand
{
    private PlugBinding? _oldBinding;

    public string Label => "Assign plug pin";

    public void Execute(DocumentContext ctx)
    {
        // Pin check runs before the lookup so a bad binding throws without touching the instance;
        // a null binding skips it.
        if (newBinding is not null && newBinding.Pin < 1)
            throw new ArgumentException($"Plug pins are numbered from 1; got {newBinding.Pin}.");
        var instance = Require(ctx);
        // The old binding is saved per Execute so undo restores exactly what this run replaced,
        // including null.
        _oldBinding = instance.Plug;
        instance.Plug = newBinding;
        ctx.Changes.Publish(new ElementModified(elementId, "plug-binding"));
    }

    public void Undo(DocumentContext ctx)
    {
        // The whole binding is swapped back as one value, never field by field.
        Require(ctx).Plug = _oldBinding;
        ctx.Changes.Publish(new ElementModified(elementId, "plug-binding"));
    }

    private SymbolInstance Require(DocumentContext ctx) =>
        (ctx.Project.PageOf(elementId)?.FindElement(elementId) as SymbolInstance)
        ?? throw new InvalidOperationException($"Symbol instance {elementId} not found.");
}
