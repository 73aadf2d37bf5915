using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Assigns a connection-point symbol instance to a specific terminal-strip pin, or clears the
/// assignment.
/// </summary>
/// <remarks>
/// <c>newBinding = null</c> clears the assignment. This command does not renumber.
/// </remarks>
public sealed class AssignInstanceToTerminalCommand(ElementId elementId, TerminalBinding? newBinding)
    : IEditCommand
{
    private TerminalBinding? _oldBinding;

    public string Label => "Assign terminal";

    public void Execute(DocumentContext ctx)
    {
        var instance = Require(ctx);
        // Captured on each Execute so undo restores what was there, including no binding.
        _oldBinding = instance.Terminal;
        // The binding is stored as given; the strip and terminal it names are not checked.
        instance.Terminal = newBinding;
        ctx.Changes.Publish(new ElementModified(elementId, "terminal-binding"));
    }

    public void Undo(DocumentContext ctx)
    {
        Require(ctx).Terminal = _oldBinding;
        ctx.Changes.Publish(new ElementModified(elementId, "terminal-binding"));
    }

    private SymbolInstance Require(DocumentContext ctx) =>
        (ctx.Project.PageOf(elementId)?.FindElement(elementId) as SymbolInstance)
        ?? throw new InvalidOperationException($"Symbol instance {elementId} not found.");
}
