using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags pages whose numbers do not run 1..N in project order.
/// </summary>
/// <remarks>
/// Page numbers are data in this model (<c>Page.Number</c>), not positions, so
/// deleting a page or reordering pages can leave numbers contradicting the
/// order the pages are drawn in. This is informational: the author fixes it by
/// reordering or renumbering.
/// </remarks>
public sealed class PageNumberGapsRule : IValidationRule
{
    public string Id => "page-number-gaps";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();
        for (var index = 0; index < project.Pages.Count; index++)
        {
            var page = project.Pages[index];
            var expected = index + 1;
            // Compares with position, so a gap at page 3 makes every later page differ too; hence
            // one finding only.
            if (page.Number == expected)
            {
                continue;
            }

            findings.Add(new ValidationFinding(Id, ValidationSeverity.Info,
                $"Page numbers do not run 1 to {project.Pages.Count}: the page at position {expected} " +
                $"is numbered {page.Number}. Reorder or renumber the pages.",
                page.Id));
            break; // one finding — it is a project-wide observation, not per page
        }

        return findings;
    }
}
