using System.Globalization;

namespace Torlalia.Core.Devices;

/// <summary>IEC 60947-5-1 contact designation labels for NO/NC/CO pairs.</summary>
public static class ContactDesignations
{
    /// <summary>
    /// The recommended-default designation label for a contact function-slot kind —
    /// A1-A2/95-96 for coils and overload contacts, 13-14/21-22/11-12-14 for an
    /// NO/NC/Changeover contact — or null when the kind has no default contact label.
    /// </summary>
    public static string? DefaultPairLabel(FunctionSlotKind kind) => kind switch
    {
        FunctionSlotKind.AuxNO => PairLabel(FunctionSlotKind.AuxNO, 1),
        FunctionSlotKind.AuxNC => PairLabel(FunctionSlotKind.AuxNC, 2),
        FunctionSlotKind.Changeover => PairLabel(FunctionSlotKind.Changeover, 1),
        FunctionSlotKind.Coil => "A1-A2",
        FunctionSlotKind.OverloadTrip => "95-96",
        _ => null,
    };

    /// <summary>The full label for the kind's pair at the given 1-based position of a block.</summary>
    public static string? PairLabel(FunctionSlotKind kind, int position)
    {
        // Positions start at 1; zero or a negative value throws rather than producing a label such
        // as "03-04".
        ArgumentOutOfRangeException.ThrowIfLessThan(position, 1);
        // Invariant culture keeps the digits plain ASCII so labels do not vary with locale.
        // Example: position 2 gives "23-24" for NO, "21-22" for NC and "21-22-24" for changeover.
        string index = position.ToString(CultureInfo.InvariantCulture);
        return kind switch
        {
            FunctionSlotKind.AuxNO => index + "3-" + index + "4",
            FunctionSlotKind.AuxNC => index + "1-" + index + "2",
            FunctionSlotKind.Changeover => $"{index}1-{index}2-{index}4",
            _ => null,
        };
    }

    /// <summary>Splits a label on '-' and '/' into its non-empty trimmed tokens.</summary>
    public static IReadOnlyList<string> Tokens(string label)
    {
        ArgumentNullException.ThrowIfNull(label);
        return label.Split(['-', '/'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// The 1-based block position the slot's label names — "23-24" has position 2 — or null
    /// when the kind has no default contact label or no position in the label parses.
    /// </summary>
    public static int? PositionOf(FunctionSlot slot)
    {
        ArgumentNullException.ThrowIfNull(slot);
        // Only kinds with a numbered pair label (NO, NC, changeover) have a position; coils and
        // overload contacts return null.
        if (PairLabel(slot.Kind, 1) is null)
            return null;

        IReadOnlyList<string> tokens = Tokens(slot.Label);
        if (tokens.Count == 0)
            return null;

        string first = tokens[0];
        // The first token needs at least two digits: the last digit is the function digit and the
        // rest is the position.
        if (first.Length < 2 || !first.All(char.IsAsciiDigit))
            return null;

        // Drops the function digit, so "23" gives 2 and "123" gives 12. NumberStyles.None rejects
        // signs and spaces.
        return int.Parse(first[..^1], NumberStyles.None, CultureInfo.InvariantCulture);
    }
}
