using System.IO;
using System.Text.Json;
using Torlalia.Core;

namespace Torlalia.App.Library;

/// <summary>
/// The palette's per-user view state: favourite symbols, recently chosen ones, the user's category
/// order and which categories are open. A missing or damaged file reads as empty; every change is
/// written straight back.
/// </summary>
public sealed class UserSymbolPreferences
{
    /// <summary>How many recently chosen symbols are remembered, most recent first.</summary>
    public const int RecentCapacity = 10;

    private readonly List<SymbolDefId> _favourites = [];
    private readonly List<SymbolDefId> _recent = [];
    private readonly List<string> _categoryOrder = [];
    private readonly HashSet<string> _expanded = new(StringComparer.Ordinal);

    private UserSymbolPreferences(string filePath) => FilePath = filePath;

    /// <summary>
    /// The per-user preferences file in local application data, never the install folder; every other
    /// per-user file sits beside it.
    /// </summary>
    public static string DefaultPath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrossWyers", "symbol-preferences.json");

    public string FilePath { get; }

    public IReadOnlyList<SymbolDefId> Favourites => _favourites;

    /// <summary>Most recently chosen first.</summary>
    public IReadOnlyList<SymbolDefId> Recent => _recent;

    /// <summary>The user's order for the categories; empty while the built-in order stands.</summary>
    public IReadOnlyList<string> CategoryOrder => _categoryOrder;

    /// <summary>Reads the file at <paramref name="filePath"/> (default <see cref="DefaultPath"/>).</summary>
    public static UserSymbolPreferences Load(string? filePath = null)
    {
        var preferences = new UserSymbolPreferences(filePath ?? DefaultPath);
        preferences.Read();
        return preferences;
    }

    public bool IsFavourite(SymbolDefId id) => _favourites.Contains(id);

    public void ToggleFavourite(SymbolDefId id)
    {
        if (!_favourites.Remove(id)) _favourites.Add(id);
        Save();
    }

    /// <summary>Stores the whole category order; true when it differs from the stored one.</summary>
    public bool SetCategoryOrder(IEnumerable<string> order)
    {
        var list = order.ToList();
        if (list.SequenceEqual(_categoryOrder, StringComparer.Ordinal)) return false;
        _categoryOrder.Clear();
        _categoryOrder.AddRange(list);
        Save();
        return true;
    }

    /// <summary>Goes back to the built-in category order; true when a user order was stored.</summary>
    public bool ResetCategoryOrder() => SetCategoryOrder([]);

    /// <summary>Drops a symbol from the favourites and the recents, e.g. after its file was deleted.</summary>
    public void Forget(SymbolDefId id)
    {
        if (_favourites.Remove(id) | _recent.Remove(id)) Save();
    }

    /// <summary>
    /// Drops stored categories that are not among <paramref name="shown"/>. A search shows no
    /// categories at all (one Results group), so an empty list forgets nothing.
    /// </summary>
    public void ForgetMissingCategories(IReadOnlyCollection<string> shown)
    {
        if (shown.Count == 0) return;
        var keep = new HashSet<string>(shown, StringComparer.Ordinal);
        if (_categoryOrder.RemoveAll(category => !keep.Contains(category))
            + _expanded.RemoveWhere(category => !keep.Contains(category)) > 0)
            Save();
    }

    /// <summary>Categories are closed until the user opens them.</summary>
    public bool IsCategoryExpanded(string category) => _expanded.Contains(category);

    public void SetCategoryExpanded(string category, bool expanded)
    {
        if (expanded ? _expanded.Add(category) : _expanded.Remove(category)) Save();
    }

    /// <summary>Moves a chosen symbol to the front of the recents; true when the recents changed.</summary>
    public bool NoteChosen(SymbolDefId id)
    {
        if (_recent.Count > 0 && _recent[0] == id) return false;
        _recent.Remove(id);
        _recent.Insert(0, id);
        if (_recent.Count > RecentCapacity) _recent.RemoveRange(RecentCapacity, _recent.Count - RecentCapacity);
        Save();
        return true;
    }

    private void Read()
    {
        try
        {
            if (!File.Exists(FilePath)) return;
            using var document = JsonDocument.Parse(File.ReadAllBytes(FilePath));
            if (document.RootElement.ValueKind != JsonValueKind.Object) return;
            var root = document.RootElement;
            _favourites.AddRange(Strings(root, "favourites").Distinct().Select(id => new SymbolDefId(id)));
            _recent.AddRange(Strings(root, "recent").Distinct().Take(RecentCapacity).Select(id => new SymbolDefId(id)));
            _categoryOrder.AddRange(Strings(root, "categoryOrder").Distinct());
            _expanded.UnionWith(Strings(root, "expandedCategories"));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // A damaged sidecar is view state, not document data: start from empty preferences.
        }
    }

    /// <summary>The string items of an array property; anything else in the file is ignored.</summary>
    private static IEnumerable<string> Strings(JsonElement root, string name) =>
        root.TryGetProperty(name, out var array) && array.ValueKind == JsonValueKind.Array
            ? array.EnumerateArray().Where(item => item.ValueKind == JsonValueKind.String).Select(item => item.GetString()!).ToList()
            : [];

    private void Save()
    {
        try
        {
            var directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                writer.WriteStartObject();
                WriteArray(writer, "favourites", _favourites.Select(id => id.Value));
                WriteArray(writer, "recent", _recent.Select(id => id.Value));
                WriteArray(writer, "categoryOrder", _categoryOrder);
                WriteArray(writer, "expandedCategories", _expanded.Order(StringComparer.Ordinal));
                writer.WriteEndObject();
            }
            File.WriteAllBytes(FilePath, stream.ToArray());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Not remembered for the next launch; the current session still works.
        }
    }

    private static void WriteArray(Utf8JsonWriter writer, string name, IEnumerable<string> values)
    {
        writer.WriteStartArray(name);
        foreach (var value in values) writer.WriteStringValue(value);
        writer.WriteEndArray();
    }
}
