using System.Globalization;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Plc;

/// <summary>
/// One requested module under a PLC drop, in user vocabulary: a kind ("DI"), a channel count, and the slot number the
/// hardware is plugged into. <paramref name="NumberStep"/>, when null, follows the project's PLC numbering;
/// <paramref name="DescriptionPrefix"/> is what every channel's description starts from.
/// </summary>
public sealed record PlcModuleSpec(
    string Kind,
    int ChannelCount,
    int Slot,
    int StartNumber = 0,
    int? NumberStep = null,
    string DescriptionPrefix = "")
{
    /// <summary>The number step this module is numbered at under <paramref name="pattern"/> — its own override, else
    /// the project's.</summary>
    public int StepUnder(PlcAddressPattern pattern)
    {
        // The null check runs even when the module carries its own step, so a null pattern always
        // throws, whichever step would be used.
        ArgumentNullException.ThrowIfNull(pattern);
        // A null NumberStep falls back to the pattern's step, so one module can be numbered at its
        // own step while the rest follow the project. With StartNumber 100 and a step of 8,
        // channel 2 carries 116.
        return NumberStep ?? pattern.NumberStep;
    }

    /// <summary>The number the <paramref name="channel"/> carries.</summary>
    public int NumberAt(int channel, PlcAddressPattern pattern)
        => StartNumber + channel * StepUnder(pattern);

    /// <summary>The pin/slot id the channel is built and matched by.</summary>
    public string ChannelIdAt(int channel) => PlcChannelId.For(Slot, channel);

    /// <summary>The channel's description — empty when the module carries no description prefix.</summary>
    public string DescriptionAt(int channel)
        => string.IsNullOrEmpty(DescriptionPrefix) ? "" : DescriptionPrefix + channel.ToString(CultureInfo.InvariantCulture);

    /// <summary>"16-channel DI in slot 0".</summary>
    public override string ToString() => $"{ChannelCount}-channel {Kind} in slot {Slot}";
}
