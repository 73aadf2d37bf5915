using System.Globalization;

namespace Torlalia.Engine.Plc;

/// <summary>
/// The channel identity shared by the whole station: a PLC module's channel is
/// identified by where it sits, as the pair of its slot and channel indices,
/// written <c>{slot}:{channel}</c> (ADR 0020). The id is deliberately
/// positional rather than a content-derived name.
/// </summary>
public static class PlcChannelId
{
    /// <summary>The slot and channel indices are joined with this character.</summary>
    public const char Separator = ':';

    /// <summary>The canonical id: <c>{slot}:{channel}</c>.</summary>
    public static string For(int slot, int channel) =>
        string.Concat(
            slot.ToString(CultureInfo.InvariantCulture),
            Separator.ToString(),
            channel.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Reads a channel id back into its slot and channel indices, rejecting
    /// anything that is not exactly two non-negative integers around a single
    /// <see cref="Separator"/>.
    /// </summary>
    public static bool TryParse(string slotId, out int slot, out int channel)
    {
        slot = 0;
        channel = 0;
        if (string.IsNullOrEmpty(slotId))
        {
            return false;
        }

        // Keep the split to a single separator so the two parts are unambiguous.
        var split = slotId.IndexOf(Separator);
        // Rejects an empty slot part (":4"), an empty channel part ("3:"), and more than one
        // separator ("1:2:3").
        if (split <= 0 || split != slotId.LastIndexOf(Separator) || split == slotId.Length - 1)
        {
            return false;
        }

        // Both parts must succeed; on failure slot or channel may hold a partial result, so
        // callers must check the return value.
        return TryReadIndex(slotId.AsSpan(0, split), out slot) && TryReadIndex(slotId.AsSpan(split + 1), out channel);
    }

    private static bool TryReadIndex(ReadOnlySpan<char> text, out int value) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
}
