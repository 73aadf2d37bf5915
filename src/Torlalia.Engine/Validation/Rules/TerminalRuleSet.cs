namespace Torlalia.Engine.Validation.Rules;

/// <summary>The terminal-block checks; their declaration order is the finding-list order for a project
/// that is wrong in more than one way.</summary>
public static class TerminalRuleSet
{
    /// <summary>The terminal-block rules in their standard order.</summary>
    public static IReadOnlyList<IValidationRule> CreateTerminalRules() =>
    [
        new DanglingTerminalBindingRule(),
        new DoubleBoundTerminalRule(),
        new DanglingBridgeRule(),
        new NonConsecutiveBlockRule(),
        new BridgedDisconnectRule(),
        new UnboundTerminalInstanceRule(),
    ];
}
