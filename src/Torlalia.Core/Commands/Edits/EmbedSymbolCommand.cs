using Torlalia.Core.Events;
using Torlalia.Core.Symbols;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Embeds a library symbol into <see cref="Project.EmbeddedSymbols"/> so the project file carries
/// its own copy. No-op if that exact version is already embedded; a different version already
/// present is an error — that requires an explicit library update, not a silent overwrite.
/// </summary>
public sealed class EmbedSymbolCommand(SymbolDefinition symbol) : IEditCommand
{
    private bool _added;

    public string Label => $"Embed symbol {symbol.Id}";

    public void Execute(DocumentContext ctx)
    {
        if (ctx.Project.EmbeddedSymbols.TryGetValue(symbol.Id, out var existing))
        {
            // Reset before the early return so undo after a no-op Execute does not remove an entry
            // it did not add.
            _added = false;
            // The same object, or any object with an equal version, counts as already embedded and
            // is a no-op.
            if (!ReferenceEquals(existing, symbol) && existing.Version != symbol.Version)
                throw new InvalidOperationException(
                    $"Symbol {symbol.Id} is already embedded at version {existing.Version}; " +
                    $"embedding version {symbol.Version} requires an explicit library update.");
            return;
        }
        // Reached only when the id is absent, so this never overwrites an existing entry.
        ctx.Project.EmbeddedSymbolsMutable[symbol.Id] = symbol;
        _added = true;
        ctx.Changes.Publish(new EmbeddedSymbolsChanged(symbol.Id));
    }

    public void Undo(DocumentContext ctx)
    {
        // Leaves a symbol embedded by an earlier command in place when this command added nothing.
        if (!_added) return;
        ctx.Project.EmbeddedSymbolsMutable.Remove(symbol.Id);
        ctx.Changes.Publish(new EmbeddedSymbolsChanged(symbol.Id));
    }
}
