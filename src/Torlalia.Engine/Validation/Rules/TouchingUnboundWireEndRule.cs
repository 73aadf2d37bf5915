/*
 * Warns about each wire end that lies exactly on a symbol pin without being bound to it. The check
 * walks every page's elements in order and skips anything that is not a symbol instance. For each
 * instance it asks LooseEndBindings which wire ends touch its pins unbound. Each such end becomes
 * one finding, tied to the page and the wire rather than the instance.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Wiring;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// A wire end that is exactly on a symbol pin but not bound to it: when the symbol moves, the wire end
/// stays behind.
/// </summary>
public sealed class TouchingUnboundWireEndRule : IValidationRule
{
    /// <inheritdoc />
    public string Id => "touching-unbound-wire-end";

    /// <inheritdoc />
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

                // Each loose end yields its own finding, so two unbound wire ends on one symbol
                // give two warnings.
                foreach (var looseEnd in LooseEndBindings.ForInstance(project, page, instance))
                {
                    findings.Add(new ValidationFinding(Id, ValidationSeverity.Warning,
                        $"A wire end on page {page.Number} sits exactly on pin " +
                        $"'{looseEnd.Reference.PinId}' of {Name(project, instance)} at {looseEnd.At} mm " +
                        "but is not connected — it will stay behind when the symbol moves. " +
                        "Nudge the symbol (landing binds it), or drag the wire end onto the pin.",
                        page.Id, looseEnd.WireId));
                }
            }
        }

        return findings;
    }

    /// <summary>
    /// Names the symbol by its device tag only when DeviceId is set and FindDevice resolves it;
    /// otherwise it uses the quoted symbol definition id.
    /// </summary>
    private static string Name(Project project, SymbolInstance instance)
    {
        return instance.DeviceId is { } id && project.FindDevice(id) is { } device
            ? device.Tag
            : "'" + instance.SymbolDefId.Value + "'";
    }
}
