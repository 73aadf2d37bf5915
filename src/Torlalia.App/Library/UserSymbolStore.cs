using System.IO;
using Torlalia.Core;
using Torlalia.Core.Symbols;
using Torlalia.Serialization;

namespace Torlalia.App.Library;

/// <summary>
/// The user's own symbols: one <c>&lt;symbolId&gt;.json</c> file each, in a per-user folder beside
/// <see cref="UserSymbolPreferences.DefaultPath"/>, read by <see cref="SymbolLibrary"/> after the
/// built-ins.
/// </summary>
public static class UserSymbolStore
{
    /// <summary>The folder the user's symbols are saved into.</summary>
    public static string Directory { get; } =
        Path.Combine(Path.GetDirectoryName(UserSymbolPreferences.DefaultPath)!, "Symbols");

    /// <summary>Whether a file for this id already exists in <see cref="Directory"/>.</summary>
    public static bool Holds(SymbolDefId id) => File.Exists(PathOf(id, null));

    /// <summary>Writes the symbol into <see cref="Directory"/> and returns the path written.</summary>
    public static string Save(SymbolDefinition definition)
    {
        // Checked first, so an id that cannot be a file name never reaches the writer.
        PathOf(definition.Id, null);
        return SymbolFileWriter.WriteToDirectory(definition, Directory);
    }

    /// <summary>
    /// The file a symbol is stored in, in <paramref name="directory"/> or else <see cref="Directory"/>.
    /// Throws <see cref="ArgumentException"/> when the id cannot be a file name.
    /// </summary>
    public static string PathOf(SymbolDefId id, string? directory)
    {
        var name = id.Value;
        if (string.IsNullOrWhiteSpace(name) || name is "." or ".."
            || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(['/', '\\', ':']) >= 0)
            throw new ArgumentException($"'{name}' cannot be used as a symbol file name.", nameof(id));
        return Path.Combine(directory ?? Directory, name + ".json");
    }

    /// <summary>Removes the symbol's file from <paramref name="directory"/> or else <see cref="Directory"/>.</summary>
    public static void Delete(SymbolDefId id, string? directory)
    {
        File.Delete(PathOf(id, directory));
    }
}
