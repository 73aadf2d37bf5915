using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a terminal strip with two rows reading the same number, which leaves the wire schedule, the
/// BOM and the terminal-sheet index no way to tell them apart. The number is user data on the terminal
/// (<see cref="Terminal.Number"/>), so a copied row, hand-edited project files or an import that
/// preserved vendor numbering all reach the same state.
/// </summary>
/// <remarks>
/// Ordinal, case-insensitive comparison: two terminals reading "1" and "1" is the defect, and so are
/// "a" and "A". The catalogue does not forbid blank numbers (new terminals start that way and the
/// column is filled afterwards), so blank entries are ignored rather than counted against the strip.
/// </remarks>
public sealed class DuplicateTerminalNumbersRule : IValidationRule
{
    public string Id => "duplicate-terminal-numbers";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        List<ValidationFinding> findings = new();
        foreach (TerminalStrip strip in project.TerminalStrips)
        {
            // Counting starts afresh for each strip, so the same number on two different strips is
            // not a duplicate.
            Dictionary<string, int> counts = new(StringComparer.OrdinalIgnoreCase);
            List<string> order = new();
            foreach (Terminal terminal in strip.Terminals)
            {
                if (string.IsNullOrWhiteSpace(terminal.Number))
                {
                    continue;
                }

                if (counts.TryGetValue(terminal.Number, out int seen))
                {
                    counts[terminal.Number] = seen + 1;
                }
                else
                {
                    counts[terminal.Number] = 1;
                    order.Add(terminal.Number);
                }
            }

            // Every repeated number on a strip is gathered into one finding, e.g. "1 (2 times), 4
            // (3 times)", in the order each number first appears.
            List<string> duplicates = order
                .Where(number => counts[number] > 1)
                .Select(number => $"{number} ({counts[number]} times)")
                .ToList();
            if (duplicates.Count == 0)
            {
                continue;
            }

            findings.Add(new ValidationFinding(
                Id,
                ValidationSeverity.Error,
                $"Terminal strip {strip.Tag} has duplicate terminal numbers: {string.Join(", ", duplicates)}. " +
                "The wire schedule cannot tell them apart.",
                StripId: strip.Id));
        }

        return findings;
    }
}
