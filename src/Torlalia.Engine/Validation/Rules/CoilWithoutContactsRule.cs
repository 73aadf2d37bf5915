using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.Devices;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Reports a <see cref="Device"/> with a coil instance somewhere in the project but no
/// contact instance anywhere at all — a relay that operates and nothing it switches.
/// </summary>
/// <remarks>
/// <para>
/// Kinds come from <see cref="InstanceFunction.KindOf"/>, which resolves each instance's
/// function for the device, rather than from the symbol alone.
/// </para>
/// <para>
/// One finding per offending device — anchored at its first coil instance so the findings
/// pane can jump to it. <c>Severity.Info</c>: the rule states what it saw and leaves the
/// judgement to the reader.
/// </para>
/// </remarks>
public sealed class CoilWithoutContactsRule : IValidationRule
{
    public string Id => "coil-without-contacts";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var findings = new List<ValidationFinding>();

        foreach (Device device in project.Devices)
        {
            (Page Page, SymbolInstance Instance)? coil = null;
            bool hasContact = false;

            // All instances are scanned even after a contact is found; the coil anchor is the
            // first coil in InstancesOf order.
            foreach ((Page page, SymbolInstance instance) in project.InstancesOf(device.Id))
            {
                FunctionSlotKind kind = InstanceFunction.KindOf(project, instance);
                if (kind == FunctionSlotKind.Coil)
                {
                    // ??= keeps the first coil seen, so later coils never move the anchor.
                    coil ??= (page, instance);
                }
                else if (ContactKinds.IsContact(kind))
                {
                    hasContact = true;
                }
            }

            // A device with contacts but no coil, or with neither, yields no finding.
            if (hasContact || coil is null)
            {
                continue;
            }

            (Page Page, SymbolInstance Instance) first = coil.Value;
            findings.Add(new ValidationFinding(
                Id,
                ValidationSeverity.Info,
                $"Coil {device.Tag} has no contacts drawn anywhere in the project.",
                first.Page.Id,
                first.Instance.Id,
                device.Id));
        }

        return findings;
    }
}
