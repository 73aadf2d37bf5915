using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Terminals;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// A terminal symbol placed but not belonging to any strip: it carries no designation, appears in no
/// terminal list and on no terminal plan. Runs only over terminal symbol instances, so a project full
/// of ordinary symbols answers this not at all.
/// </summary>
public sealed class UnboundTerminalInstanceRule : IValidationRule
{
    /// <inheritdoc />
    public string Id => "unbound-terminal-instance";

    /// <inheritdoc />
    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();

        // Only terminal symbol instances are visited, so ordinary symbols never reach this check.
        foreach (var (page, instance) in TerminalSymbols.On(project))
        {
            if (instance.Terminal is not null)
            {
                continue;
            }

            // A definition that cannot be found falls back to the short form of the symbol
            // definition id, so the message always names something.
            var name = InstanceFunction.DefinitionOf(project, instance)?.Name
                ?? TerminalSymbols.ShortName(instance.SymbolDefId);
            findings.Add(new ValidationFinding(Id, ValidationSeverity.Error,
                $"The terminal \"{name}\" on page {page.Number} at {instance.Placement.At} mm belongs to no "
                + "strip; it appears in no terminal list and on no terminal plan.",
                page.Id, instance.Id));
        }

        return findings;
    }
}
