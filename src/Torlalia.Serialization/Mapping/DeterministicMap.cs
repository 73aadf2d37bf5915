namespace Torlalia.Serialization.Mapping;

/// <summary>
/// Produces deterministic dictionary order for the few custom collections we intentionally serialize as
/// sorted lists.
/// </summary>
/// <remarks>
/// The source dictionaries are unordered, so DTO construction sorts them here, with explicit ordinal
/// key ordering, before serialization.
/// </remarks>
internal static class DeterministicMap
{
    internal static IReadOnlyDictionary<string, string> Sorted(IReadOnlyDictionary<string, string> source)
        => Sorted<string>(source);

    internal static IReadOnlyDictionary<string, T> Sorted<T>(IReadOnlyDictionary<string, T> source)
    {
        // Ordinal comparison makes the order independent of culture; for example "B" sorts before
        // "a" because uppercase letters have lower code points.
        SortedDictionary<string, T> sorted = new(StringComparer.Ordinal);
        foreach ((string key, T value) in source)
        {
            // The source keys are unique, so the indexer never overwrites anything here; it simply
            // fills the copy.
            sorted[key] = value;
        }

        return sorted;
    }
}
