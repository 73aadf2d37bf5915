/*
 * Groups every terminal-bound symbol in the project by its strip id and terminal id, then reports
 * one warning for each pair drawn two or more times. Pages are walked in page-number order and
 * keys are kept in first-seen order, so findings come out in a stable sequence and each points at
 * the earliest drawing found.
 */
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a terminal drawn more than once: two or more <see cref="SymbolInstance"/>s carrying the
/// same <see cref="TerminalBinding"/> anywhere in the project.
/// </summary>
/// <remarks>
/// The terminal list can report only one of the drawings, so the duplicate is reported as a warning.
/// </remarks>
public sealed class DoubleBoundTerminalRule : IValidationRule
{
    public string Id => "double-bound-terminal";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        Dictionary<(StripId Strip, TerminalId Terminal), List<(Page Page, SymbolInstance Symbol)>> claims = new();
        List<(StripId Strip, TerminalId Terminal)> order = new();

        // Ordering by page number makes hits[0] the drawing on the lowest-numbered page, and the
        // finding points at that drawing.
        foreach (Page page in project.Pages.OrderBy(p => p.Number))
        {
            foreach (ElementBase element in page.Elements)
            {
                if (element is not SymbolInstance symbol || symbol.Terminal is not { } binding)
                {
                    continue;
                }

                (StripId Strip, TerminalId Terminal) key = (binding.StripId, binding.TerminalId);
                if (!claims.TryGetValue(key, out List<(Page Page, SymbolInstance Symbol)>? list))
                {
                    claims[key] = list = new List<(Page Page, SymbolInstance Symbol)>();
                    // Each key is recorded once, on first sight, so the findings follow drawing
                    // order rather than dictionary order.
                    order.Add(key);
                }

                list.Add((page, symbol));
            }
        }

        List<ValidationFinding> findings = new();
        foreach ((StripId Strip, TerminalId Terminal) key in order)
        {
            List<(Page Page, SymbolInstance Symbol)> hits = claims[key];
            if (hits.Count < 2)
            {
                continue;
            }

            TerminalStrip? strip = project.TerminalStrips.FirstOrDefault(candidate => candidate.Id == key.Strip);
            Terminal? terminal = strip?.Terminals.FirstOrDefault(candidate => candidate.Id == key.Terminal);
            // A binding whose strip or row no longer exists is skipped, because there is no tag or
            // number to print; the dangling-terminal-binding rule reports that case.
            if (strip is null || terminal is null)
            {
                continue;
            }

            // Distinct collapses repeated pages, so three drawings on pages 2, 2 and 5 print "page
            // 2, 5" next to a count of 3.
            string pages = string.Join(", ", hits.Select(claim => claim.Page.Number).Distinct());
            findings.Add(new ValidationFinding(
                Id,
                ValidationSeverity.Warning,
                $"Terminal {strip.Tag}:{terminal.Number} is drawn {hits.Count} times " +
                $"(page {pages}); the terminal list can report only one of them.",
                hits[0].Page.Id,
                hits[0].Symbol.Id,
                StripId: strip.Id));
        }

        return findings;
    }
}
