using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a symbol instance whose definition is not embedded in the project.
///
/// The spec requires projects to be self-contained: every symbol an instance
/// references must travel inside the document. An instance that points at a
/// missing definition cannot be drawn.
/// </summary>
public sealed class MissingSymbolDefinitionRule : IValidationRule
{
    public string Id => "missing-symbol-definition";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();
        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                // Lookup is by exact definition id in the embedded-symbols table; any instance
                // whose id is absent is an error.
                if (element is not SymbolInstance instance || project.EmbeddedSymbols.ContainsKey(instance.SymbolDefId))
                {
                    continue;
                }

                findings.Add(new ValidationFinding(Id, ValidationSeverity.Error,
                    $"The symbol \"{instance.SymbolDefId}\" placed on page {page.Number} is not " +
                    "embedded in the project; it cannot be drawn and the project is not self-contained.",
                    page.Id, instance.Id));
            }
        }

        return findings;
    }
}
