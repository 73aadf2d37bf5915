using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Plc;

/// <summary>A channel's address label in two channel projections of one PLC.</summary>
public sealed record PlcAddressChange(
    string SlotId,
    string PlcKind,
    string OldLabel,
    string NewLabel)
{
    /// <summary>Did the channel's address change?</summary>
    public bool Changed => !string.Equals(OldLabel, NewLabel, StringComparison.Ordinal);

    /// <summary>The slot id, then the old and the new label.</summary>
    public override string ToString() => SlotId + ": " + OldLabel + " → " + NewLabel;
}

/// <summary>A channel that was left out, with the reason why.</summary>
public sealed record PlcSkippedChannel(string SlotId, string Reason)
{
    /// <summary>The slot id, then the reason.</summary>
    public override string ToString() => SlotId + ": " + Reason;
}

/// <summary>The new label and description for the channel slot with the given id.</summary>
public sealed record PlcSlotUpdate(
    string SlotId,
    string Label,
    string Description);
