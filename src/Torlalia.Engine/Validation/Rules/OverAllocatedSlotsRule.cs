using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags device/slot pairs whose drawings exceed the device's own data.
///
/// A slot drawn more often than the device's <c>Max</c> means there are more
/// graphics than the device provides. The check reports it (a stale <c>Max</c>,
/// a slot deleted from its device, or a drawing muddle) and points at the first
/// surplus graphic. An instance pointing at a slot its device no longer carries
/// is reported too: the allocation has nothing to draw from.
/// </summary>
public sealed class OverAllocatedSlotsRule : IValidationRule
{
    public string Id => "over-allocated-slots";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();
        foreach (var device in project.Devices)
        {
            var instances = project.InstancesOf(device.Id).ToList();

            foreach (var slot in device.FunctionSlots)
            {
                // Instances with a null slot never match, so they count against no slot.
                var assigned = instances.FindAll(pair => pair.Item2.FunctionSlotId == slot.Id);
                if (assigned.Count <= slot.Max)
                {
                    continue;
                }

                // The graphic at index Max is the first surplus one; the clamp keeps the index
                // valid if Max is negative. Example: Max 2 with 3 drawn points at the third.
                var (offenderPage, offenderInstance) = assigned[Math.Clamp(slot.Max, 0, assigned.Count - 1)];
                findings.Add(new ValidationFinding(Id, ValidationSeverity.Warning,
                    $"{device.Tag} slot {slot.Label} is drawn {assigned.Count} times; " +
                    $"the device provides {slot.Max}.",
                    offenderPage.Id, offenderInstance.Id, device.Id));
            }

            foreach (var (page, instance) in instances)
            {
                var slotId = instance.FunctionSlotId;
                // Instances without a slot are unallocated, not dangling, so only a named but
                // unknown slot is reported.
                if (slotId is null || device.FindSlot(slotId) is not null)
                {
                    continue;
                }

                findings.Add(new ValidationFinding(Id, ValidationSeverity.Warning,
                    $"{device.Tag} has no slot \"{slotId}\", but a graphic on page {page.Number} " +
                    "is assigned to it.",
                    page.Id, instance.Id, device.Id));
            }
        }

        return findings;
    }
}
