using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using System;
using System.Collections.Generic;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags devices that share a tag. Cross-references, BOM lines and index entries all resolve a device
/// by its tag, so a shared tag makes several of them ambiguous.
/// </summary>
/// <remarks>
/// The comparison is ordinal and case-insensitive on purpose: catalogue import and manual entry both
/// produce "K1" and "k1", and a tag that differs only in case still collides once a printer and a BOM
/// export disagree about which casing is right. Blank tags are skipped.
/// </remarks>
public sealed class DuplicateDeviceTagsRule : IValidationRule
{
    public string Id => "duplicate-device-tags";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        // Ordinal case-insensitive keys make "K1" and "k1" one group; the key kept is the first
        // spelling seen.
        Dictionary<string, List<Device>> devicesByTag = new(StringComparer.OrdinalIgnoreCase);
        List<string> tagOrder = new();

        foreach (Device device in project.Devices)
        {
            if (string.IsNullOrWhiteSpace(device.Tag))
            {
                continue;
            }

            if (!devicesByTag.TryGetValue(device.Tag, out List<Device>? devices))
            {
                devicesByTag[device.Tag] = devices = new List<Device>();
                // The tag order keeps findings in device order instead of in hash order.
                tagOrder.Add(device.Tag);
            }

            devices.Add(device);
        }

        List<ValidationFinding> findings = new();
        foreach (string tag in tagOrder)
        {
            List<Device> devices = devicesByTag[tag];
            if (devices.Count < 2)
            {
                continue;
            }

            findings.Add(new ValidationFinding(
                Id,
                ValidationSeverity.Error,
                $"Device tag \"{devices[0].Tag}\" is used by {devices.Count} devices; " +
                $"every cross-reference and BOM line for it is ambiguous.",
                DeviceId: devices[0].Id));
        }

        return findings;
    }
}
