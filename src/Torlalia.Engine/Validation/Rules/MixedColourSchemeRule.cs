using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a project whose wires are drawn in more than one AS/NZS 3000
/// conductor-identification scheme.
///
/// The rule is a warning and gates nothing: it deletes, hides and rewrites no
/// element. Wires whose style belongs to neither scheme are not counted.
///
/// A project wholly in one scheme is clean. The finding points at the first
/// wire of the minority scheme; on an exact tie the scheme whose first wire
/// appears earlier in drawing order is treated as the majority.
/// </summary>
public sealed class MixedColourSchemeRule : IValidationRule
{
    public string Id => "mixed-colour-schemes";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        // Insertion order is the tie-break, so the wires are walked in drawing
        // order: an exact tie then reports the scheme whose first wire is earlier.
        var tallies = new Dictionary<WireColourScheme, Tally>();
        // Counts only classified wires, so Order is a position among classified wires, used solely
        // to break ties.
        var order = 0;
        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                if (element is not Wire wire)
                {
                    continue;
                }

                if (ColourSchemes.Classify(wire.Style) is not { } scheme)
                {
                    continue;
                }

                if (tallies.TryGetValue(scheme, out var tally))
                {
                    tally.Count++;
                }
                else
                {
                    // The first wire of each scheme is remembered, so the finding can point at
                    // where the minority scheme starts.
                    tallies[scheme] = new Tally(page, wire.Id, order);
                }

                order++;
            }
        }

        // Only a project that genuinely carries both schemes is mixed. A wire
        // whose style belongs to neither scheme is not classified, so it can
        // never push a project over this line by itself.
        if (!tallies.TryGetValue(WireColourScheme.Harmonised, out var harmonised) ||
            !tallies.TryGetValue(WireColourScheme.Legacy, out var legacy))
        {
            return [];
        }

        // Example: 5 harmonised against 5 legacy with harmonised first seen at order 0 makes
        // harmonised the majority.
        var harmonisedIsMajority = harmonised.Count != legacy.Count
            ? harmonised.Count > legacy.Count
            : harmonised.Order < legacy.Order;

        var (majority, minority, majorityScheme, minorityScheme) = harmonisedIsMajority
            ? (harmonised, legacy, WireColourScheme.Harmonised, WireColourScheme.Legacy)
            : (legacy, harmonised, WireColourScheme.Legacy, WireColourScheme.Harmonised);

        var message =
            $"This project's installation wiring mixes both AS/NZS 3000 colour schemes: " +
            $"{Describe(majority, majorityScheme)}, and {Describe(minority, minorityScheme)}. " +
            "Table 3.4 Note 3 does not permit Australian/NZ and European cable identification colours in the same " +
            "wiring enclosure or multi-core cable. Equipment and panel wiring is outside Table 3.4 and is not counted here.";
        return
        [
            new ValidationFinding(Id, ValidationSeverity.Warning, message,
                minority.Page.Id, minority.Wire)
        ];
    }

    private static string Describe(Tally tally, WireColourScheme scheme) =>
        $"{(tally.Count == 1 ? "1 wire" : $"{tally.Count} wires")} in the {ColourSchemes.Label(scheme)} " +
        $"scheme ({ColourSchemes.ActiveColourNames(scheme)}), first on page {tally.Page.Number}";

    /// <summary>
    /// A class, not a struct, so incrementing Count through the dictionary value updates the stored
    /// tally.
    /// </summary>
    private sealed class Tally
    {
        public Tally(Page page, ElementId wire, int order)
        {
            Page = page;
            Wire = wire;
            Order = order;
            Count = 1;
        }

        internal Page Page { get; }

        internal ElementId Wire { get; }

        internal int Order { get; }

        internal int Count { get; set; }
    }
}
