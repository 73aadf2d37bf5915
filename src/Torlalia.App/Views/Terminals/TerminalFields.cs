using System.Globalization;
using Torlalia.Core.Devices;

namespace Torlalia.App.Views.Terminals;

/// <summary>
/// The words and checks the terminal editors share for a terminal row's fields — the kind list and
/// the cross-section, read and written the same way in the properties panel, the rail table and the
/// wire section. Pure — no WPF.
/// </summary>
public static class TerminalFields
{
    /// <summary>The kinds in the order the pickers list them — the default (feed-through) first.</summary>
    public static IReadOnlyList<TerminalKind> Kinds { get; } =
    [
        TerminalKind.FeedThrough,
        TerminalKind.Fused,
        TerminalKind.Disconnect,
        TerminalKind.Earth,
    ];

    /// <summary>The word the pickers use for <paramref name="kind"/>.</summary>
    public static string LabelOf(TerminalKind kind) => kind switch
    {
        TerminalKind.FeedThrough => "Feed-through",
        TerminalKind.Fused => "Fused",
        TerminalKind.Disconnect => "Disconnect",
        TerminalKind.Earth => "Earth (PE)",
        _ => kind.ToString(),
    };

    /// <summary>A cross-section as the designer types it — invariant, up to three decimals: 2.5, 0.75, 16.</summary>
    public static string CsaText(double csaMm2) => csaMm2.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads a cross-section in mm²: a finite, strictly positive number, in the invariant culture or
    /// the current one.
    /// </summary>
    public static bool TryParseCsa(string? typed, out double csaMm2)
    {
        var trimmed = (typed ?? string.Empty).Trim();
        // Invariant first, so "2.5" reads everywhere; a comma culture's "2,5" falls through to the
        // current culture.
        if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out csaMm2) &&
            !double.TryParse(trimmed, NumberStyles.Float, CultureInfo.CurrentCulture, out csaMm2))
            return false;
        return csaMm2 > 0 && double.IsFinite(csaMm2);
    }
}
