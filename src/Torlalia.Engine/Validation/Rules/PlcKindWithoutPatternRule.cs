using Torlalia.Core.Devices;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags device slots that carry a PLC kind the project's address-pattern table
/// no longer defines.
/// </summary>
/// <remarks>
/// Re-applying the address patterns skips any slot whose kind has no
/// definition, so such slots keep whatever address they have. The finding is
/// reported once per kind and device, listing every slot that carries it.
/// </remarks>
public sealed class PlcKindWithoutPatternRule : IValidationRule
{
    public string Id => "plc-kind-without-pattern";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var findings = new List<ValidationFinding>();
        foreach (var device in project.Devices)
        {
            // Kinds reported in the order the device first carries them, with
            // every slot that names each one, so the finding can say how many
            // channels are affected and where.
            var slotsByKind = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var kindsInOrder = new List<string>();
            foreach (var slot in device.FunctionSlots)
            {
                // Slots without a kind take no address; kinds the table defines are fine.
                if (string.IsNullOrWhiteSpace(slot.PlcKind) ||
                    project.Settings.FindPlcAddressPattern(slot.PlcKind) is not null)
                {
                    continue;
                }

                // Kinds are grouped ignoring case, matching one finding per kind per device.
                if (!slotsByKind.TryGetValue(slot.PlcKind, out var slotIds))
                {
                    slotsByKind[slot.PlcKind] = slotIds = [];
                    kindsInOrder.Add(slot.PlcKind);
                }

                slotIds.Add(slot.Id);
            }

            foreach (var kind in kindsInOrder)
            {
                var channels = slotsByKind[kind];
                // Severity is Error, unlike the other slot checks, as these addresses can no
                // longer be regenerated.
                findings.Add(new ValidationFinding(Id, ValidationSeverity.Error,
                    $"{device.Tag} has {channels.Count} channel(s) of kind \"{kind}\" " +
                    $"({string.Join(", ", channels)}) that this project's PLC address-pattern " +
                    "table no longer defines; their addresses stand as they are, and re-applying " +
                    "the patterns will skip them.",
                    DeviceId: device.Id));
            }
        }

        return findings;
    }
}
