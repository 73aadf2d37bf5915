using System;
using Torlalia.App.Library;
using Torlalia.Core.Symbols;

namespace Torlalia.App.Views.Palette;

/// <summary>
/// The consequences of removing a user symbol, for the confirmation box.
///
/// <para>
/// Removing one's own symbol is trivial: it is one file. What is not trivial is saying
/// plainly what that removes and what it leaves alone, because a project keeps its own
/// copy of every definition it places — so a user reading the box must not conclude that
/// reopening their drawings will lose anything, or that an already-placed symbol will go
/// away with the library entry. It will not; both survive, and this says so.
/// </para>
///
/// <para>
/// The library's own definitions have no such route at all: the palette offers no command
/// to remove one, and this helper answers for none — asking about a library symbol is a
/// caller error, not a second way to delete it.
/// </para>
/// </summary>
public static class UserSymbolDeletion
{
    /// <summary>Title of the confirmation.</summary>
    public const string Caption = "Delete symbol";

    /// <summary>
    /// The confirmation for deleting <paramref name="symbol"/> — the symbol's name, the
    /// file that goes, and what survives.
    /// </summary>
    public static string Prompt(SymbolDefinition symbol, string? directory = null)
    {
        ArgumentNullException.ThrowIfNull(symbol);

        // A null path still yields a prompt, with the generic file sentence, instead of failing
        // the confirmation.
        string? path = FilePath(symbol, directory);
        return $"Delete “{symbol.Name}” ({symbol.Id.Value}) from your symbols?"
            + Environment.NewLine + Environment.NewLine
            + (path is null ? "The library file is removed permanently." : path + " is removed permanently.")
            + Environment.NewLine + Environment.NewLine
            + "Open projects are NOT affected. A drawing embeds its own copy of every symbol it "
            + "places, so anything already drawn keeps working and keeps the artwork it was drawn "
            + "with — this only removes the symbol from the palette."
            + Environment.NewLine + Environment.NewLine
            + "This cannot be undone.";
    }

    /// <summary>
    /// The file <see cref="SymbolDefinition"/> is stored in, or <c>null</c> when its id
    /// cannot be a file name (a built-in's, which a caller should never pass).
    /// </summary>
    public static string? FilePath(SymbolDefinition symbol, string? directory = null)
    {
        ArgumentNullException.ThrowIfNull(symbol);
        try
        {
            // PathOf rejects an id that cannot be a file name with ArgumentException; only that
            // exception is turned into null, any other propagates.
            return UserSymbolStore.PathOf(symbol.Id, directory);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
