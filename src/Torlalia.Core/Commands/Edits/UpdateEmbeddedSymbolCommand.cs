using Torlalia.Core.Events;
using Torlalia.Core.Symbols;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Replaces the project's <i>embedded copy</i> of a symbol definition with an
/// edited version. It deliberately does not touch the user library: editing a
/// project's symbol must never quietly change what every other project gets.
/// </summary>
public sealed class UpdateEmbeddedSymbolCommand : IEditCommand
{
    private readonly SymbolDefinition _symbol;
    private SymbolDefinition? _old;

    public UpdateEmbeddedSymbolCommand(SymbolDefinition symbol)
    {
        _symbol = symbol;
    }

    public string Label => $"Update symbol {_symbol.Id}";

    public void Execute(DocumentContext ctx)
    {
        // Only replaces a symbol already embedded in the project. Undo assumes a prior value
        // exists.
        if (!ctx.Project.EmbeddedSymbols.TryGetValue(_symbol.Id, out SymbolDefinition? existing))
        {
            throw new InvalidOperationException(
                $"Symbol {_symbol.Id} is not embedded in this project; embedding it is EmbedSymbolCommand's job.");
        }

        _old = existing;
        // Only the project's copy is replaced. Symbol instances that reference this Id will
        // resolve to the new definition.
        ctx.Project.EmbeddedSymbolsMutable[_symbol.Id] = _symbol;
        ctx.Changes.Publish(new EmbeddedSymbolsChanged(_symbol.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        ctx.Project.EmbeddedSymbolsMutable[_symbol.Id] = _old!;
        ctx.Changes.Publish(new EmbeddedSymbolsChanged(_symbol.Id));
    }
}
