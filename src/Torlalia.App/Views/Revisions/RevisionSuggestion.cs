using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torlalia.Core.Documents;

namespace Torlalia.App.Views.Revisions;

/// <summary>
/// What to type in the [Add revision] panel's Rev box (§7): the step after the last entry.
///
/// - Letters run <c>A</c>, <c>B</c>, ... <c>Z</c>, <c>AA</c>.
/// - A trailing number counts on with its zero padding kept, and the prefix before it carries:
///   <c>R01</c> suggests <c>R02</c>.
///
/// A last entry that is neither shape gives an empty suggestion.
/// </summary>
public static class RevisionSuggestion
{
    /// <summary>The start of a revision letter series.</summary>
    public const string First = "A";

    /// <summary>
    /// The revision string that follows <paramref name="history"/>'s last entry; <see cref="First"/>
    /// when there is no entry or the last one is blank, and empty when the last entry has no shape
    /// to continue.
    /// </summary>
    public static string Next(IReadOnlyList<RevisionEntry> history)
    {
        ArgumentNullException.ThrowIfNull(history);
        if (history.Count == 0) return First;
        // Surrounding whitespace is ignored, so an entry made only of spaces counts as blank and
        // restarts at "A".
        var last = history[^1].Rev.Trim();
        if (last.Length == 0) return First;

        var digits = TrailingDigits(last);
        // Trailing digits take precedence over letters, so "A1" suggests "A2". A non-digit prefix
        // of any kind is kept as it is.
        if (digits > 0) return CountOn(last, digits);
        // Mixed shapes such as "R1A" or "B-" give no suggestion. Letters are upper-cased, so "b"
        // suggests "C".
        return last.All(char.IsAsciiLetter) ? NextLetters(last.ToUpperInvariant()) : "";
    }

    private static int TrailingDigits(string rev)
    {
        // This counts digits backward from the end and stops at the first non-digit: "R012" gives
        // 3.
        var count = 0;
        while (count < rev.Length && char.IsAsciiDigit(rev[^(count + 1)])) count++;
        return count;
    }

    /// <summary>"R01" with two digits is "R02"; the zero padding survives the step.</summary>
    private static string CountOn(string rev, int digits)
    {
        // A run too long for a long fails to parse, and long.MaxValue would overflow on increment.
        // Both give no suggestion.
        if (!long.TryParse(rev[^digits..], NumberStyles.None, CultureInfo.InvariantCulture, out var count)
            || count == long.MaxValue) return "";
        // Padding keeps the original width as a minimum only: "R09" gives "R10", and "R99" gives
        // "R100".
        return rev[..^digits] + (count + 1).ToString(CultureInfo.InvariantCulture).PadLeft(digits, '0');
    }

    /// <summary>"A" is "B", "Z" is "AA"; "AB" is "AC".</summary>
    private static string NextLetters(string rev)
    {
        var letters = rev.ToCharArray();
        // This works like an odometer from the right: each 'Z' rolls to 'A' and carries left.
        for (var index = letters.Length - 1; index >= 0; index--)
        {
            if (letters[index] != 'Z')
            {
                letters[index]++;
                return new string(letters);
            }
            letters[index] = 'A';
        }
        // When every letter was 'Z', the length grows by one: "ZZ" gives "AAA".
        return "A" + new string(letters);
    }
}
