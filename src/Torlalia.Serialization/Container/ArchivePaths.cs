/*
 * Names and recognises entries in the project container: symbols as "symbols/{id}.json", pages as
 * "pages/page-N.json" with N zero-padded to the width PageDigits gives, so ordinal name order is
 * page order.
 */
using System.Globalization;

namespace Torlalia.Serialization.Container;

/// <summary>The entry names inside a <c>.elecproj</c> container.</summary>
internal static class ArchivePaths
{
    private const string PagesFolder = "pages/";
    private const string SymbolsFolder = "symbols/";
    private const string Extension = ".json";

    public static string SymbolEntry(string symbolId) => SymbolsFolder + symbolId + Extension;

    /// <summary>
    /// The length check rejects a bare "symbols/.json", so the symbol id must have at least one
    /// character.
    /// </summary>
    public static bool IsSymbolEntry(string entryName) =>
        entryName.StartsWith(SymbolsFolder, StringComparison.Ordinal)
        && entryName.EndsWith(Extension, StringComparison.Ordinal)
        && entryName.Length > SymbolsFolder.Length + Extension.Length;

    /// <summary>The zero-pad width that makes ordinal order page order.</summary>
    public static int PageDigits(int pageCount) => pageCount.ToString(CultureInfo.InvariantCulture).Length;

    /// <summary>
    /// With 12 pages the width is 2, so page 3 becomes "pages/page-03.json" and sorts before
    /// "page-10".
    /// </summary>
    public static string PageEntry(int oneBasedNumber, int digits) =>
        PagesFolder + "page-" + oneBasedNumber.ToString(CultureInfo.InvariantCulture).PadLeft(digits, '0') + Extension;

    public static bool IsPageEntry(string entryName)
    {
        const string prefix = PagesFolder + "page-";
        if (!entryName.StartsWith(prefix, StringComparison.Ordinal) || !entryName.EndsWith(Extension, StringComparison.Ordinal))
        {
            return false;
        }
        // Only ASCII digits may sit between prefix and extension, so "page-.json" and
        // "page-3a.json" are refused.
        string number = entryName[prefix.Length..^Extension.Length];
        return number.Length > 0 && number.All(char.IsAsciiDigit);
    }
}
