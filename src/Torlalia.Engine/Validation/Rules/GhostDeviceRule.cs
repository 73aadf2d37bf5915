using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine.Terminals;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a symbol instance that names a device by id the project no longer
/// carries — an orphaned link, left behind for example by deleting a device
/// without walking its drawings.
/// </summary>
/// <remarks>
/// Such an instance is in no device schedule, cross-references nothing, and
/// shows no tag, so only a check looking at the link can report it.
/// </remarks>
public sealed class GhostDeviceRule : IValidationRule
{
    public string Id => "ghost-device";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();

        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                if (element is not SymbolInstance instance)
                {
                    continue;
                }

                // An instance with no device id at all is not a ghost; unlinked contacts are
                // reported by the orphan-contacts rule.
                if (instance.DeviceId is { } deviceId && project.FindDevice(deviceId) is null)
                {
                    var named = TerminalSymbols.ShortName(instance.SymbolDefId);
                    findings.Add(new ValidationFinding(Id, ValidationSeverity.Warning,
                        $"The {named} on page {page.Number} at {instance.Placement.At} mm is linked to a device " +
                        "this project does not carry; it appears in no device schedule, cross-references to " +
                        "nothing, and shows no tag.",
                        page.Id, instance.Id, deviceId));
                }
            }
        }

        return findings;
    }
}
