using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Plugs;
using Torlalia.Engine.Terminals;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// A plug symbol placed but never bound to a pin of its plug: it carries no designation and appears in
/// no schedule. Mirrors <see cref="UnboundTerminalInstanceRule"/>; runs only over plug symbol
/// instances.
/// </summary>
public sealed class UnboundPlugInstanceRule : IValidationRule
{
    /// <inheritdoc />
    public string Id => "unbound-plug-instance";

    /// <inheritdoc />
    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();

        // Only plug symbol instances are visited, so ordinary symbols never reach this check.
        foreach (var (page, instance) in PlugSymbols.On(project))
        {
            if (instance.Plug is not null)
            {
                continue;
            }

            // A definition that cannot be found falls back to the short form of the symbol
            // definition id, so the message always names something.
            var name = InstanceFunction.DefinitionOf(project, instance)?.Name
                ?? TerminalSymbols.ShortName(instance.SymbolDefId);
            findings.Add(new ValidationFinding(Id, ValidationSeverity.Error,
                $"The plug symbol \"{name}\" on page {page.Number} at {instance.Placement.At} mm is "
                + "bound to no plug pin; it carries no designation and appears in no schedule.",
                page.Id, instance.Id));
        }

        return findings;
    }
}
