using System.IO;
using Torlalia.Core;
using Torlalia.Core.Symbols;
using Torlalia.Serialization;

namespace Torlalia.App.Library;

/// <summary>
/// Every symbol available at run time — the built-ins and the user's own.
/// </summary>
/// <remarks>
/// <b>Built-ins load first and cannot be overwritten.</b> A user symbol that claims
/// a built-in's id is skipped and named in <see cref="Failures"/>, because silently
/// shadowing a built-in would change the meaning of every drawing already placed
/// from it. Each per-symbol failure is recorded and the rest still load.
/// Ordering is set HERE, not left to file-system enumeration order, which
/// differs between machines.
/// </remarks>
public sealed class SymbolLibrary {
    private readonly HashSet<SymbolDefId> _userSymbolIds;

    private SymbolLibrary(IReadOnlyList<SymbolDefinition> symbols,
        IReadOnlyList<SymbolDefinition> userSymbols, IReadOnlyList<string> failures,
        string? directory, string userDirectory) {
        Symbols = symbols;
        UserSymbols = userSymbols;
        Failures = failures;
        Directory = directory;
        UserDirectory = userDirectory;
        _userSymbolIds = new HashSet<SymbolDefId>(userSymbols.Select(symbol => symbol.Id));
    }

    /// <summary>
    /// Every loaded symbol, built-ins first then user symbols, each group ordered by
    /// category then name.
    /// </summary>
    public IReadOnlyList<SymbolDefinition> Symbols { get; }

    /// <summary>The user's own symbols by themselves.</summary>
    public IReadOnlyList<SymbolDefinition> UserSymbols { get; }

    /// <summary>Ids of the user symbols, so callers can tell them from built-ins.</summary>
    public IReadOnlySet<SymbolDefId> UserSymbolIds => _userSymbolIds;

    /// <summary>One human-readable line per problem; empty when everything loaded cleanly.</summary>
    public IReadOnlyList<string> Failures { get; }

    /// <summary>The built-in library folder that was read, or <c>null</c> if none was found.</summary>
    public string? Directory { get; }

    /// <summary>The folder the user's own symbols are saved into.</summary>
    public string UserDirectory { get; }

    /// <summary>Whether <paramref name="symbol"/> is one the user authored.</summary>
    public bool IsUserSymbol(SymbolDefinition symbol) {
        ArgumentNullException.ThrowIfNull(symbol);
        return _userSymbolIds.Contains(symbol.Id);
    }

    /// <summary>Whether the symbol with this id is one the user authored.</summary>
    public bool IsUserSymbol(SymbolDefId id) => _userSymbolIds.Contains(id);

    /// <summary>
    /// Read both folders. A missing built-in directory is recorded in
    /// <see cref="Failures"/>.
    /// </summary>
    public static SymbolLibrary Load(string? userDirectory = null) {
        // A null argument falls back to the user symbol store's folder.
        var user = userDirectory ?? UserSymbolStore.Directory;
        var failures = new List<string>();

        var builtIn = LibraryDirectory.Resolve();
        var builtIns = new List<SymbolDefinition>();
        if (builtIn is null) {
            failures.Add("No symbol library directory found.");
        } else {
            // Built-ins are read first so their ids exist before user files are checked against
            // them.
            ReadFolder(builtIn, builtIns, failures, shadowedBy: null);
        }

        var userSymbols = new List<SymbolDefinition>();
        // A missing user folder is not a failure; it just yields no user symbols.
        if (System.IO.Directory.Exists(user)) {
            ReadFolder(user, userSymbols, failures,
                shadowedBy: builtIns.Select(symbol => symbol.Id).ToHashSet());
        }

        var sorted = Sorted(builtIns);
        var userSorted = Sorted(userSymbols);
        // Sorting each group separately keeps every built-in ahead of every user symbol, whatever
        // their categories.
        var all = sorted.Concat(userSorted).ToArray();
        return new SymbolLibrary(all, userSorted, failures, builtIn, user);
    }

    /// <summary>Build a fresh library from the same two folders this one was loaded from.</summary>
    public SymbolLibrary Reload() => Load(UserDirectory);

    private static List<SymbolDefinition> Sorted(List<SymbolDefinition> symbols) =>
        [.. symbols.OrderBy(symbol => symbol.Category, StringComparer.Ordinal).ThenBy(symbol => symbol.Name, StringComparer.Ordinal)];

    /// <summary>Read every symbol in one folder, in file-name order.</summary>
    private static void ReadFolder(string directory, List<SymbolDefinition> into,
        List<string> failures, IReadOnlySet<SymbolDefId>? shadowedBy) {
        string[] files;
        try {
            // Files are read in ordinal name order, so when failures occur they are listed in the
            // same order each time.
            files = [.. System.IO.Directory.GetFiles(directory, "*.json").Order(StringComparer.Ordinal)];
        } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
            failures.Add($"{directory}: {ex.Message}");
            return;
        }

        foreach (var file in files) {
            SymbolDefinition symbol;
            try {
                // Each file is read on the default base grid.
                symbol = SymbolFileReader.ReadFromFile(file, SymbolFileReader.DefaultBaseGridMm);
            } catch (Exception ex) when (ex is ProjectFormatException or IOException or UnauthorizedAccessException) {
                failures.Add($"{Path.GetFileName(file)}: {ex.Message}");
                continue;
            }

            // A shadowing file is skipped and reported, and the built-in is kept.
            if (shadowedBy is not null && shadowedBy.Contains(symbol.Id)) {
                failures.Add($"{Path.GetFileName(file)}: '{symbol.Id.Value}' is already a built-in symbol, so the copy "
                    + $"in {directory} was skipped. Shadowing a built-in would silently change every drawing "
                    + "that already places that symbol; save it under a different symbolId to keep both.");
                continue;
            }

            into.Add(symbol);
        }
    }
}
