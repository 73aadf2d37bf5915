using Torlalia.Core;
using Torlalia.Core.Devices;

namespace Torlalia.Engine.Reports;

/// <summary>
/// One realised function slot of a device in the schedule: which terminal
/// or switching position it is, and which sheets place it as that role
/// (ADR 0023). An empty <see cref="References"/> is a spare.
/// </summary>
public sealed record DeviceSlotUsage(
    string SlotId,
    string Label,
    FunctionSlotKind Kind,
    IReadOnlyList<string> References,
    string Description = "")
{
    /// <summary>True when no symbol is placed as this slot.</summary>
    public bool IsSpare => References.Count == 0;

    /// <summary>
    /// A spare slot renders as "X1: spare", a used one as "X1: 3/2, 4/5".
    /// </summary>
    public override string ToString() =>
        $"{Label}: " + (IsSpare ? "spare" : string.Join(", ", References));
}

/// <summary>
/// One device of the register with where and how it is placed: its slot
/// columns and the sheets it appears on (ADR 0023). A device can be placed
/// on no sheet at all while the register stays complete;
/// <see cref="PageNumbers"/> is then empty.
/// </summary>
/// <param name="UnslottedReferences">
/// Placed references that do not point at one of the device's slots:
/// ad-hoc placements, or symbols linked to the device without a slot.
/// Kept out of the slot columns so the two stay visible.
/// </param>
public sealed record DeviceScheduleRow(
    DeviceId DeviceId,
    string Tag,
    string ClassKey,
    string Description,
    string Function,
    string Location,
    IReadOnlyList<int> PageNumbers,
    IReadOnlyList<DeviceSlotUsage> Slots,
    IReadOnlyList<string> UnslottedReferences)
{
    /// <summary>
    /// Unslotted references are checked too, but any placement also adds its sheet, so in practice
    /// PageNumbers alone decides this.
    /// </summary>
    public bool IsPlaced => PageNumbers.Count > 0 || UnslottedReferences.Count > 0;

    /// <summary>
    /// Used and spare always add up to the slot count, because each slot is exactly one of the two.
    /// </summary>
    public int UsedSlotCount => Slots.Count(slot => !slot.IsSpare);

    public int SpareSlotCount => Slots.Count(slot => slot.IsSpare);

    /// <summary>The unused slots — what the device offers for the next cable.</summary>
    public IEnumerable<DeviceSlotUsage> SpareSlots => Slots.Where(slot => slot.IsSpare);

    public override string ToString() =>
        $"{Tag}: {UsedSlotCount} used, {SpareSlotCount} spare, sheets [{string.Join(", ", PageNumbers)}]";
}
