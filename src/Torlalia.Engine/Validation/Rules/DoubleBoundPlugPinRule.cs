using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a plug pin drawn more than once: two or more <see cref="SymbolInstance"/>s carrying the same
/// <see cref="PlugBinding"/> anywhere in the project.
/// </summary>
/// <remarks>
/// A pin has a plug face and a socket face and nothing more, so a further drawing of it states a single
/// one twice. The duplicate arises from sidecar editing rather than from any command, so the engine
/// reports rather than repairs.
/// </remarks>
public sealed class DoubleBoundPlugPinRule : IValidationRule
{
    public string Id => "double-bound-plug-pin";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        Dictionary<(PlugId Plug, int Pin), List<(Page Page, SymbolInstance Symbol)>> claims = new();
        List<(PlugId Plug, int Pin)> order = new();

        // Pages are walked in page-number order so that the first hit, which the finding points
        // at, is the earliest drawing.
        foreach (Page page in project.Pages.OrderBy(p => p.Number))
        {
            foreach (ElementBase element in page.Elements)
            {
                if (element is not SymbolInstance symbol || symbol.Plug is not { } binding)
                {
                    continue;
                }

                (PlugId Plug, int Pin) key = (binding.PlugId, binding.Pin);
                if (!claims.TryGetValue(key, out List<(Page Page, SymbolInstance Symbol)>? list))
                {
                    claims[key] = list = new List<(Page Page, SymbolInstance Symbol)>();
                    // The order list records first appearance, so findings come out in drawing
                    // order rather than in dictionary order.
                    order.Add(key);
                }

                list.Add((page, symbol));
            }
        }

        List<ValidationFinding> findings = new();
        foreach ((PlugId Plug, int Pin) key in order)
        {
            List<(Page Page, SymbolInstance Symbol)> hits = claims[key];
            if (hits.Count < 2)
            {
                continue;
            }

            // Two drawings with different symbols are the pin's plug face and socket face, not a duplicate.
            if (hits.Count == 2 && hits[0].Symbol.SymbolDefId != hits[1].Symbol.SymbolDefId)
            {
                continue;
            }

            Plug? plug = project.FindPlug(key.Plug);
            // A pin of a missing plug is left to the plug-binding rule, which keeps the same
            // symbol from being reported twice.
            if (plug is null)
            {
                continue;
            }

            // A page that holds several copies is named once, e.g. hits on pages 3, 3 and 5 print
            // "3, 5".
            string pages = string.Join(", ", hits.Select(claim => claim.Page.Number).Distinct());
            findings.Add(new ValidationFinding(
                Id,
                ValidationSeverity.Warning,
                $"Plug pin {plug.DesignationOf(key.Pin)} is drawn {hits.Count} times " +
                $"(page {pages}); a pin has a plug face and a socket face, and nothing more.",
                hits[0].Page.Id,
                hits[0].Symbol.Id));
        }

        return findings;
    }
}
