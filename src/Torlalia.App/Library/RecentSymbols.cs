namespace Torlalia.App.Library;

/// <summary>
/// The symbols placed most recently in this session, for the ribbon's gallery.
/// </summary>
public sealed class RecentSymbols
{
    private readonly List<string> _ids = [];

    /// <summary>Moves the symbol to the front.</summary>
    public void Touch(string symbolId)
    {
        _ids.Remove(symbolId);
        _ids.Insert(0, symbolId);
    }

    /// <summary>
    /// Up to <paramref name="count"/> ids, most recent first, topped up from
    /// <paramref name="libraryIds"/> in library order. A recent id no longer in the library still takes
    /// its place; the caller skips it.
    /// </summary>
    public IReadOnlyList<string> GalleryIds(IEnumerable<string> libraryIds, int count) =>
        _ids.Concat(libraryIds.Where(id => !_ids.Contains(id))).Take(count).ToList();
}
