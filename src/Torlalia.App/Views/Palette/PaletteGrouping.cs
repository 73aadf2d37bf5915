using Torlalia.Core;
using Torlalia.Core.Symbols;

namespace Torlalia.App.Views.Palette;

/// <summary>
/// One titled group for the palette presenter (DESIGN §7 F.1): a pinned group (Favourites,
/// Recently Used), "My Symbols", a catalogue category, or a transient Results group.
/// <paramref name="Key"/> is the stable identity the collapsed state is persisted under;
/// <paramref name="Members"/> is display-ordered; <paramref name="Collapsible"/> says whether
/// the header offers a collapse toggle; <paramref name="MarkUserSymbols"/> decides whether
/// members get the "you authored this" mark.
/// </summary>
public sealed record PaletteGroup(
    string Key,
    string Title,
    IReadOnlyList<SymbolDefinition> Members,
    bool Collapsible,
    bool MarkUserSymbols);

/// <summary>
/// Pure `SymbolDefinition` list → <see cref="PaletteGroup"/> list transform for the symbol
/// palette (DESIGN §7B–§7K): the empty-query layout — Favourites and Recently Used when
/// non-empty, then the catalogue categories in the §7C.1 category order, then "My Symbols"
/// last — and the transient "Results" group while a query is active (favourites first,
/// otherwise registry order). No I/O, no view state — the presenter (`PaletteView`) builds
/// these groups from the registry, the project's user-symbol ids and the toolbar query, and
/// the headless tests assert on the transform directly. Empty categories are omitted; the
/// group title of a category group is the category string.
/// </summary>
public static class PaletteGrouping
{
    /// <summary>Group titles — Title Case strings, display-ready (§2.3: no ALL-CAPS).</summary>
    public const string MySymbolsTitle = "My Symbols";

    public const string ResultsTitle = "Results";

    public const string FavouritesTitle = "Favourites";

    public const string RecentTitle = "Recently Used";

    /// <summary>Group keys (collapsed-state identity). Category keys are <c>category:</c>
    /// + the category string.</summary>
    public const string MySymbolsKey = "origin:user";

    public const string ResultsKey = "results";

    /// <summary>Pinned groups (DESIGN §7C.1–§7C.3), listed before the categories.
    /// Rendered only when non-empty.</summary>
    public const string FavouritesKey = "pinned:favourites";

    public const string RecentKey = "pinned:recent";

    public const string CategoryKeyPrefix = "category:";

    /// <summary>
    /// The §7C.1 category order: ten fixed categories first, "Earth and annotation"
    /// last among them; any category not in this list sorts Ordinal after this list.
    /// </summary>
    private static readonly string[] CategoryOrder =
    [
        "Protection and isolation",
        "Switching devices",
        "Operator devices",
        "Field devices and sensors",
        "Loads and actuators",
        "Supply and conversion",
        "PLC and I/O",
        "Terminals, wiring, connections",
        "Plugs and sockets",
        "Earth and annotation",
    ];

    /// <summary>The category a <c>category:*</c> group key denotes, or null for any other key.</summary>
    public static string? CategoryOf(string key) =>
        key != null && key.StartsWith(CategoryKeyPrefix, StringComparison.Ordinal)
            ? key[CategoryKeyPrefix.Length..]
            : null;

    /// <summary>
    /// The "Results" predicate (UX §F.2): case-insensitive substring over name, id, or any
    /// keyword.
    /// </summary>
    public static bool Matches(SymbolDefinition definition, string query)
    {
        ArgumentNullException.ThrowIfNull(definition, nameof(definition));
        ArgumentNullException.ThrowIfNull(query, nameof(query));
        // Any() stops at the first matching keyword. An empty keyword list simply falls through to
        // the id check.
        return definition.Name.Contains(query, StringComparison.OrdinalIgnoreCase)
            || definition.Keywords.Any(keyword => keyword.Contains(query, StringComparison.OrdinalIgnoreCase))
            || definition.Id.Value.Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The group list for the given toolbar query. <paramref name="symbols"/> is the full
    /// registry (projection order — builtin catalogue first, then "My Symbols" user entries,
    /// §7C); <paramref name="userSymbolIds"/> the ids the project carries (user entries and
    /// package clones); query empty → Favourites (by name, id tiebreak) and Recently Used
    /// (stored order, favourites skipped) when non-empty, then the catalogue categories of the
    /// non-user symbols in the user order and then the §7C.1 order (any other category Ordinal
    /// after it), each in registry order, empty categories omitted; "My Symbols" last,
    /// alphabetically by name (id tiebreak); query non-empty → the single non-collapsible
    /// "Results" group, favourites first, otherwise registry order (no group when nothing
    /// matches). <paramref name="favourites"/> / <paramref name="recent"/> /
    /// <paramref name="categoryOrder"/> are the per-user view state (UX §7C.1–§7C.3) — defaults
    /// keep the pre-§7.2 behaviour for any caller that does not supply them.
    /// </summary>
    public static IReadOnlyList<PaletteGroup> Build(
        IReadOnlyList<SymbolDefinition> symbols,
        IReadOnlySet<SymbolDefId> userSymbolIds,
        string query,
        IReadOnlyList<SymbolDefId>? favourites = null,
        IReadOnlyList<SymbolDefId>? recent = null,
        IReadOnlyList<string>? categoryOrder = null)
    {
        ArgumentNullException.ThrowIfNull(symbols, nameof(symbols));
        ArgumentNullException.ThrowIfNull(userSymbolIds, nameof(userSymbolIds));
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        // Built from the raw favourite ids, including ids that no longer resolve. Both the Results
        // ordering and the Recently Used filter test against this set.
        var pinned = new HashSet<SymbolDefId>(favourites ?? []);
        // A whitespace-only query counts as empty and gives the full grouped layout. Matching uses
        // the trimmed text, so surrounding spaces never stop a match.
        var trimmed = query.Trim();
        if (trimmed.Length > 0)
        {
            var matches = symbols
                .Where(symbol => Matches(symbol, trimmed))
                .OrderByDescending(symbol => pinned.Contains(symbol.Id)) // §7C.1 rule 1: favourites pinned to the top
                .ToList();
            // When nothing matches, no groups are returned at all, rather than a Results group
            // with no members.
            return matches.Count == 0
                ? Array.Empty<PaletteGroup>()
                : [new PaletteGroup(ResultsKey, ResultsTitle, matches, Collapsible: false, MarkUserSymbols: true)];
        }

        // Holds the symbols whose id is not in userSymbolIds, in registry order. Only these feed
        // the category groups; the others appear under "My Symbols" and, if pinned, in Favourites
        // or Recently Used.
        var catalogueSymbols = symbols.Where(symbol => !userSymbolIds.Contains(symbol.Id)).ToList();

        var groups = new List<PaletteGroup>();

        // UX §7C.3: Favourites — every favourited definition (builtin or owner user symbol),
        // name order. Absent when empty or no favourite resolves.
        var byId = ById(symbols);
        // Ordinal comparison puts uppercase before lowercase, so "Zeta" sorts before "alpha". The
        // id tiebreak makes the order deterministic when names are equal.
        var favouriteMembers = Resolve(byId, favourites)
            .OrderBy(symbol => symbol.Name, StringComparer.Ordinal)
            .ThenBy(symbol => symbol.Id.Value, StringComparer.Ordinal)
            .ToList();
        if (favouriteMembers.Count > 0)
        {
            groups.Add(new PaletteGroup(FavouritesKey, FavouritesTitle, favouriteMembers, Collapsible: true,
                MarkUserSymbols: true));
        }

        // UX §7C.3: Recently Used — most-recent-first as stored; resolves to builtins and any
        // owner user symbol. Entries already in Favourites are skipped ("Recently Used" shows
        // what is *not* already shown above). Absent when empty.
        var recentMembers = Resolve(byId, recent).Where(symbol => !pinned.Contains(symbol.Id)).ToList();
        // Recently Used keeps its stored most-recent-first order. Filtering out favourites can
        // leave it empty, in which case it is omitted.
        if (recentMembers.Count > 0)
        {
            groups.Add(new PaletteGroup(RecentKey, RecentTitle, recentMembers, Collapsible: true,
                MarkUserSymbols: true));
        }

        foreach (var category in OrderedCategories(catalogueSymbols, categoryOrder))
        {
            // Members keep registry order. The category string is compared Ordinal, matching the
            // comparison used by OrderedCategories.
            var members = catalogueSymbols
                .Where(symbol => string.Equals(symbol.Category, category, StringComparison.Ordinal))
                .ToList();
            if (members.Count > 0)
            {
                // The key is the prefix plus the exact category string, so CategoryOf on this key
                // returns that category again.
                groups.Add(new PaletteGroup(CategoryKeyPrefix + category, category, members, Collapsible: true,
                    MarkUserSymbols: false));
            }
        }

        // Same Ordinal name-then-id ordering as Favourites. Registry order is not used here.
        var mine = symbols.Where(symbol => userSymbolIds.Contains(symbol.Id))
            .OrderBy(symbol => symbol.Name, StringComparer.Ordinal)
            .ThenBy(symbol => symbol.Id.Value, StringComparer.Ordinal).ToList();
        if (mine.Count > 0)
        {
            groups.Add(new PaletteGroup(MySymbolsKey, MySymbolsTitle, mine, Collapsible: true,
                MarkUserSymbols: false));
        }

        return groups;
    }

    private static Dictionary<SymbolDefId, SymbolDefinition> ById(IReadOnlyList<SymbolDefinition> symbols)
    {
        var byId = new Dictionary<SymbolDefId, SymbolDefinition>();
        foreach (var symbol in symbols)
        {
            // TryAdd keeps the first definition for a repeated id. Because the registry lists
            // builtins before user entries, a builtin wins over a later entry with the same id
            // when favourites and recent ids are resolved.
            byId.TryAdd(symbol.Id, symbol);
        }
        return byId;
    }

    /// <summary>Resolves stored ids to live definitions, preserving the stored order and
    /// silently skipping ids that no longer resolve (UX §7C.2 — transient state).</summary>
    private static IEnumerable<SymbolDefinition> Resolve(
        Dictionary<SymbolDefId, SymbolDefinition> byId, IReadOnlyList<SymbolDefId>? ids)
    {
        // A null id list resolves to no members, which leaves the group empty and therefore
        // absent.
        if (ids == null)
        {
            yield break;
        }
        foreach (var id in ids)
        {
            if (byId.TryGetValue(id, out var symbol))
            {
                yield return symbol;
            }
        }
    }

    /// <summary>The present categories in render order: the present, duplicate-free entries of
    /// <paramref name="userOrder"/> (§7C.1 rule 3) first, then the fixed §7C.1 order, then any
    /// category in neither, Ordinal — nothing is dropped or duplicated.</summary>
    private static IEnumerable<string> OrderedCategories(
        IReadOnlyList<SymbolDefinition> symbols, IReadOnlyList<string>? userOrder)
    {
        // Distinct is Ordinal, so categories that differ only in case become separate groups.
        var present = symbols.Select(symbol => symbol.Category)
            .Distinct(StringComparer.Ordinal).ToList();

        var shown = new List<string>();
        if (userOrder != null)
        {
            foreach (var category in userOrder)
            {
                // User-order entries that no symbol uses are skipped, and a repeated entry is
                // shown only once, at its first position.
                if (present.Contains(category, StringComparer.Ordinal)
                    && !shown.Contains(category, StringComparer.Ordinal))
                {
                    shown.Add(category);
                    yield return category;
                }
            }
        }

        foreach (var category in CategoryOrder)
        {
            if (present.Contains(category, StringComparer.Ordinal)
                && !shown.Contains(category, StringComparer.Ordinal))
            {
                // Fixed-order categories are not added to shown. That is safe because the final
                // loop excludes every CategoryOrder entry by itself, so none is yielded twice.
                yield return category;
            }
        }

        // Categories in neither list come last, sorted Ordinal. For example, a user order ["Plugs
        // and sockets"] with an extra category "Cables" gives "Plugs and sockets", then the other
        // present fixed categories, then "Cables".
        foreach (var category in present
            .Where(category => !CategoryOrder.Contains(category, StringComparer.Ordinal)
                && !shown.Contains(category, StringComparer.Ordinal))
            .OrderBy(category => category, StringComparer.Ordinal))
        {
            yield return category;
        }
    }
}
