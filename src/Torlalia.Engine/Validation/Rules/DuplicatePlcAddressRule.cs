using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using System;
using System.Collections.Generic;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags devices whose PLC channels are wired to one address, within a single device.
/// </summary>
/// <remarks>
/// <para>
/// The review scope is one device, deliberately not the project: a project-wide comparison would flag
/// two genuinely unrelated items that happen to carry the same textual address. Within a device, a
/// repeated address (<c>%IX0.0.0</c> on both <c>X0</c> and <c>X7</c>) is the same fault shape as two
/// terminals on one number. Addresses are compared ordinally and case-insensitively.
/// </para>
/// <para>
/// Empty or blank labels are skipped because IO slots may be created blank and filled in afterwards,
/// so a blank slot must not imply a collision.
/// </para>
/// </remarks>
public sealed class DuplicatePlcAddressRule : IValidationRule
{
    public string Id => "duplicate-plc-address";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        List<ValidationFinding> findings = new();
        foreach (Device device in project.Devices)
        {
            // The dictionary is rebuilt for every device, which keeps the scope to one device: the
            // same address on two devices is never compared.
            Dictionary<string, List<string>> slotsByAddress = new(StringComparer.OrdinalIgnoreCase);
            List<string> addressOrder = new();

            foreach (FunctionSlot slot in device.FunctionSlots)
            {
                // Only PLC IO slots take part; other slot kinds may share a label without it
                // meaning anything.
                if (slot.Kind != FunctionSlotKind.PlcChannel || string.IsNullOrWhiteSpace(slot.Label))
                {
                    continue;
                }

                if (!slotsByAddress.TryGetValue(slot.Label, out List<string>? slots))
                {
                    slotsByAddress[slot.Label] = slots = new List<string>();
                    addressOrder.Add(slot.Label);
                }

                slots.Add(slot.Id);
            }

            foreach (string address in addressOrder)
            {
                List<string> slots = slotsByAddress[address];
                if (slots.Count < 2)
                {
                    continue;
                }

                findings.Add(new ValidationFinding(
                    Id,
                    ValidationSeverity.Error,
                    $"{device.Tag} uses the PLC address \"{address}\" on {slots.Count} channels " +
                    $"({string.Join(", ", slots)}); one of them is wired to a point the " +
                    "program is not reading.",
                    DeviceId: device.Id));
            }
        }

        return findings;
    }
}
