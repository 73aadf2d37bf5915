namespace Torlalia.Engine.Validation.Rules;

/// <summary>The plug-binding checks; declaration order is the finding-list order.</summary>
public static class PlugRuleSet
{
    /// <summary>The plug-binding rules in their standard order.</summary>
    public static IReadOnlyList<IValidationRule> CreatePlugRules() =>
    [
        new DanglingPlugBindingRule(),
        new DoubleBoundPlugPinRule(),
        new PlugPinOutOfRangeRule(),
        new UnboundPlugInstanceRule(),
    ];
}
