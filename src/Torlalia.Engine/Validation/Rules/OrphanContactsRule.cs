using Torlalia.Core.Documents;
using Torlalia.Engine.Devices;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a contact graphic that belongs to no device.
///
/// The spec requires every contact graphic to cross-reference its contact-element
/// slot on the device, and the device-page report groups contacts under their
/// parent. A contact that exists only on a page has no existence the device
/// knows about: it never appears in the mirror on the coil's home page and
/// cannot be reported on. This check reports every contact instance that
/// carries no device link.
/// </summary>
public sealed class OrphanContactsRule : IValidationRule
{
    public string Id => "orphan-contacts";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();
        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                // Only unlinked instances are considered; a linked one with a missing device is a
                // ghost device instead.
                if (element is not SymbolInstance instance || instance.DeviceId is not null)
                {
                    continue;
                }

                var kind = InstanceFunction.KindOf(project, instance);
                // Non-contact symbols may legitimately stand without a device.
                if (!ContactKinds.IsContact(kind))
                {
                    continue;
                }

                var named = InstanceFunction.DefinitionOf(project, instance)?.Name ?? instance.SymbolDefId.Value;
                findings.Add(new ValidationFinding(Id, ValidationSeverity.Warning,
                    $"The contact \"{named}\" on page {page.Number} belongs to no device; " +
                    "it cross-references nothing and appears in no coil's mirror.",
                    page.Id, instance.Id));
            }
        }

        return findings;
    }
}
