using System.Linq;
using System.Text;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Fillable ids for the Place form's ID box.
/// §17.3: ids are derived from the name; the field stays editable.
/// User symbols live under the "user." prefix.
/// </summary>
public static class SymbolIdNaming
{
    /// <summary>An id for a new symbol the user names from scratch: <c>user.{kebab-name}</c>.
    /// Empty when the name has no letters or digits to anchor one.</summary>
    public static string FromName(string name)
    {
        // Kebab yields empty when the name has no ASCII letter or digit, so such a name gets no id
        // at all rather than a bare "user." prefix.
        var kebab = Kebab(name);
        return kebab.Length == 0 ? "" : "user." + kebab;
    }

    /// <summary>
    /// The user-space id for a catalogued symbol, for when the user customises one (§2: built-ins
    /// are never edited in place; editing one means copying it to user.*). The first dotted segment
    /// (the pack prefix) is dropped and each remaining segment is kebab-cased; an id with a single
    /// segment keeps that segment.
    /// </summary>
    public static string ToUserCopy(string symbolId)
    {
        // Null is treated as empty, and empty segments from doubled or edge dots are dropped, so
        // ".iec..Motor" splits to just "iec" and "Motor".
        var parts = (symbolId ?? "").Split('.', System.StringSplitOptions.RemoveEmptyEntries);
        // Segments that kebab to nothing are filtered out so the id never gets an empty ".."
        // segment. For example, "iec.Motor Starter.3ph" becomes "motor-starter.3ph".
        var tail = parts.Length > 1
            ? string.Join('.', parts.Skip(1).Select(Kebab).Where(segment => segment.Length > 0))
            : Kebab(parts.FirstOrDefault());
        // An id whose every segment kebabs to nothing gives no suggestion rather than a bare
        // "user." prefix.
        return tail.Length == 0 ? "" : "user." + tail;
    }

    /// <summary>
    /// Kebab-cases a display name for an id segment: lower-cased ASCII letters and digits,
    /// runs of anything else folded to one hyphen, no leading or trailing hyphen. An empty
    /// result means the name had nothing to anchor an id on.
    /// </summary>
    public static string Kebab(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return "";
        var builder = new StringBuilder(text.Length);
        // Lower-casing first lets the single a–z range below keep capitals. Non-ASCII letters such
        // as 'é' fall outside that range and act as separators.
        foreach (var symbol in text.ToLowerInvariant())
        {
            if (symbol is >= 'a' and <= 'z' or >= '0' and <= '9')
            {
                builder.Append(symbol);
                continue;
            }
            // The length check stops a leading hyphen, and the last-char check folds a run of
            // separators into one. For example, "Motor  Starter (3ph)" becomes
            // "motor-starter-3ph-" here.
            if (builder.Length > 0 && builder[builder.Length - 1] != '-') builder.Append('-');
        }
        // Only a trailing hyphen can remain at this point; trimming it gives "motor-starter-3ph".
        return builder.ToString().Trim('-');
    }

    /// <summary>
    /// A cheap test that an id is a <c>user.</c> id with something after the prefix.
    /// </summary>
    public static bool IsWellFormed(string? symbolId)
        => !string.IsNullOrEmpty(symbolId)
            && symbolId.StartsWith("user.", System.StringComparison.Ordinal)
            && symbolId.Length > "user".Length + 1;
}
