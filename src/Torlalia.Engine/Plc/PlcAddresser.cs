using System.Globalization;

namespace Torlalia.Engine.Plc;

/// <summary>
/// The rack/slot/channel addressing scheme for programmable controllers
/// (ADR 0020): an addressing pattern such as <c>I {slot}.{ch}</c> is rendered
/// by replacing its slot, channel and group-number tokens.
/// </summary>
public static class PlcAddresser
{
    /// <summary>Slot number token of a PLC addressing pattern, e.g. <c>I {slot}.{ch}</c>.</summary>
    public const string SlotToken = "{slot}";

    /// <summary>Channel number token of a PLC addressing pattern.</summary>
    public const string ChannelToken = "{ch}";

    /// <summary>I/O group number token of a group pattern, e.g. <c>I {n}.0</c>.</summary>
    public const string NumberToken = "{n}";

    /// <summary>Renders an addressing pattern with a channel's slot, channel and group numbers.</summary>
    public static string Format(string pattern, int slot, int channel, int number)
    {
        ArgumentNullException.ThrowIfNull(pattern);

        // Tokens are replaced independently and every occurrence is replaced; a token missing from
        // the pattern is simply not rendered. With slot 3, channel 7, "I {slot}.{ch}" gives "I
        // 3.7".
        return pattern
            .Replace(SlotToken, slot.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal)
            .Replace(ChannelToken, channel.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal)
            .Replace(NumberToken, number.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);
    }
}
