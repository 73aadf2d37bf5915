using Torlalia.Core;
using Torlalia.Core.Devices;

namespace Torlalia.Engine.Plc;

/// <summary>
/// Everything a create configuration has determined, before the controller puts any of
/// it into effect.
/// </summary>
/// <remarks>
/// A valid plan carries the channels and no refusal; an invalid one carries a refusal
/// and no channels. A refusal is reported verbatim. A duplicate channel <i>address</i>
/// is a warning rather than a refusal, so the user sees the collision and corrects the
/// list themselves.
/// </remarks>
public sealed record PlcCreatePlan(
    string Tag,
    string ClassKey,
    IReadOnlyList<FunctionSlot> Slots,
    IReadOnlyList<string> Warnings,
    string? Refusal)
{
    /// <summary>True when the plan can be applied; false when <see cref="Refusal"/> explains why not.</summary>
    public bool IsValid => Refusal is null;

    /// <summary>True when the plan carries no channel slots at all.</summary>
    public bool IsEmpty => Slots.Count == 0;

    /// <summary>How many channel slots the plan would place.</summary>
    public int ChannelCount => Slots.Count;

    /// <inheritdoc />
    public override string ToString()
    {
        // A valid plan may still carry warnings, and ToString does not show them.
        return IsValid
            ? $"create {Tag}: {ChannelCount} channel(s)"
            : $"create {Tag}: refused — {Refusal}";
    }
}

/// <summary>
/// What appending a module's channels to an existing device would add, or why it cannot.
/// </summary>
/// <remarks>
/// Extending appends: existing channels keep their ids and labels, so an extend plan only
/// ever carries the <i>new</i> channels.
/// </remarks>
public sealed record PlcExtendPlan(
    DeviceId DeviceId,
    IReadOnlyList<FunctionSlot> Slots,
    IReadOnlyList<string> Warnings,
    string? Refusal)
{
    /// <summary>True when the plan can be applied; false when <see cref="Refusal"/> explains why not.</summary>
    public bool IsValid => Refusal is null;

    /// <summary>True when the plan adds no channel slots.</summary>
    public bool IsEmpty => Slots.Count == 0;

    /// <summary>How many channel slots the plan would add.</summary>
    public int ChannelCount => Slots.Count;

    /// <inheritdoc />
    public override string ToString()
    {
        // A valid extend plan may have zero channels only if the caller passed an empty module
        // list, since every accepted module adds at least one channel.
        return IsValid
            ? $"extend: {ChannelCount} channel(s)"
            : $"extend: refused — {Refusal}";
    }
}

/// <summary>
/// What re-applying the project's address patterns to an existing device would change.
/// </summary>
/// <remarks>
/// <see cref="Preview"/> lists every channel the patterns cover, changed or not;
/// <see cref="Updates"/> carries only the slots whose label actually changes.
/// </remarks>
public sealed record PlcReapplyPlan(
    DeviceId DeviceId,
    IReadOnlyList<PlcAddressChange> Preview,
    IReadOnlyList<PlcSlotUpdate> Updates,
    IReadOnlyList<PlcSkippedChannel> Skipped,
    IReadOnlyList<string> Warnings)
{
    /// <summary>True when there is nothing to write back.</summary>
    public bool IsNoOp => Updates.Count == 0;

    /// <summary>How many channels would get a new address.</summary>
    public int ChangedCount => Preview.Count(row => row.Changed);

    /// <inheritdoc />
    public override string ToString() =>
        $"re-apply: {Preview.Count} channel(s), {ChangedCount} changed, {Skipped.Count} skipped";
}
