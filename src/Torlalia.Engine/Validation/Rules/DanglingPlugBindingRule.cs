using Torlalia.Core.Documents;
using System;
using System.Collections.Generic;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a <see cref="SymbolInstance"/> whose <see cref="PlugBinding"/> names a
/// <see cref="Torlalia.Core.PlugId"/> the project does not contain — the plug pin's tag, position and
/// cross-references reach nothing and the pin is unlabelled on screen and on paper.
/// </summary>
/// <remarks>
/// Deleting a plug destroys every drawing of its pins at once by <c>DesignFile.DeletePlug</c>, so this
/// is unreachable through the command set. The rule is true layer separation — a plug-pin graphic
/// named by a sidecar that does not hold the plug.
/// </remarks>
public sealed class DanglingPlugBindingRule : IValidationRule
{
    public string Id => "dangling-plug-binding";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        List<ValidationFinding> findings = new();
        foreach (Page page in project.Pages)
        {
            foreach (ElementBase element in page.Elements)
            {
                // Only symbols that carry a plug binding are relevant; ordinary symbols and
                // symbols bound to terminals are passed over.
                if (element is not SymbolInstance symbol || symbol.Plug is not { } binding)
                {
                    continue;
                }

                // A binding counts as resolved when the plug exists; the pin number is not checked
                // against the plug here.
                if (project.FindPlug(binding.PlugId) is not null)
                {
                    continue;
                }

                // The finding carries the page and the symbol ids so the user can jump straight to
                // the orphaned drawing.
                findings.Add(new ValidationFinding(
                    Id,
                    ValidationSeverity.Error,
                    $"The plug pin on page {page.Number} at {symbol.Placement.At} mm is bound to a " +
                    $"plug that no longer exists; it has no designation anywhere.",
                    page.Id,
                    symbol.Id));
            }
        }

        return findings;
    }
}
