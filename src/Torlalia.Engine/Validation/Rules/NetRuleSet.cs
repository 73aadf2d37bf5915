using Torlalia.Engine.Connectivity;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// The validation rules that read through the connectivity graph, built around
/// one shared <see cref="ConnectivityEngine"/>.
/// </summary>
/// <remarks>
/// These rules check a page-link pairing with no conductor behind either end,
/// a wire end resting on nothing, and wire numbers that disagree with the nets
/// they travel in. All of them share the one engine they are given.
/// </remarks>
public static class NetRuleSet
{
    /// <summary>
    /// Every net-based rule, in the order its findings should appear.
    /// </summary>
    public static IReadOnlyList<IValidationRule> CreateNetRules(ConnectivityEngine connectivity)
    {
        ArgumentNullException.ThrowIfNull(connectivity);

        // The order of this list is the order findings appear; every rule shares the one engine
        // passed in.
        return
        [
            new UnpairedPageLinkRule(connectivity),

            new DanglingWireEndsRule(connectivity),
            new ConflictingWireNumbersRule(connectivity),
            new DuplicateWireNumberRule(connectivity),

            new UnconnectedPinsRule(connectivity),
            new SingleElementNetRule(connectivity),
        ];
    }
}
