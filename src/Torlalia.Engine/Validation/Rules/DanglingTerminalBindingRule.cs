using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a <see cref="SymbolInstance"/> whose <see cref="TerminalBinding"/> names a
/// <see cref="TerminalStrip"/> or a row of it that the project no longer contains — the terminal's tag,
/// position and cross-references all reach nothing, and the terminal falls out of the terminal lists
/// without a trace.
/// </summary>
/// <remarks>
/// Deleting a strip destroys its rows together with the bindings that point at them, so this is
/// unreachable through the command set; it exists because a hand-edited sidecar can name a strip the
/// document does not hold. The rule is true layer separation.
/// </remarks>
public sealed class DanglingTerminalBindingRule : IValidationRule
{
    public string Id => "dangling-terminal-binding";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        List<ValidationFinding> findings = new();
        foreach (Page page in project.Pages)
        {
            foreach (ElementBase element in page.Elements)
            {
                if (element is not SymbolInstance symbol || symbol.Terminal is not { } binding)
                {
                    continue;
                }

                // The strip and the row are checked in two steps so that the message can say which
                // of the two is missing.
                TerminalStrip? strip = project.TerminalStrips.FirstOrDefault(
                    candidate => candidate.Id == binding.StripId);

                if (strip is null)
                {
                    findings.Add(new ValidationFinding(
                        Id,
                        ValidationSeverity.Error,
                        $"The terminal on page {page.Number} at {symbol.Placement.At} mm is bound to a " +
                        $"terminal strip that no longer exists; it appears in no terminal list.",
                        page.Id,
                        symbol.Id,
                        StripId: binding.StripId));
                    // With no strip there are no rows to search, and a second finding for the same
                    // symbol would only repeat the first.
                    continue;
                }

                if (!strip.Terminals.Any(terminal => terminal.Id == binding.TerminalId))
                {
                    findings.Add(new ValidationFinding(
                        Id,
                        ValidationSeverity.Error,
                        $"The terminal on page {page.Number} at {symbol.Placement.At} mm is bound to a row of " +
                        $"strip {strip.Tag} that has been deleted; it appears in no terminal list.",
                        page.Id,
                        symbol.Id,
                        StripId: strip.Id));
                }
            }
        }

        return findings;
    }
}
