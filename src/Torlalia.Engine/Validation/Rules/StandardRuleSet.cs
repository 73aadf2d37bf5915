using Torlalia.Engine.Bounds;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// The model-level checks: everything decidable from <see cref="Torlalia.Core.Documents.Project"/> alone,
/// with no connectivity engine.
/// </summary>
public static class StandardRuleSet
{
    /// <summary>The model-level checks in their standard order, bounded against the
    /// <see cref="ElementBoundsRegistry.CreateDefault"/> bounds.</summary>
    public static IReadOnlyList<IValidationRule> CreateModelRules() => CreateModelRules(ElementBoundsRegistry.CreateDefault());

    /// <summary>
    /// The model-level checks in their standard order, bounded against <paramref name="bounds"/>.
    /// </summary>
    /// <param name="bounds">The registry <see cref="ElementOutsideDrawingAreaRule"/> defers to.</param>
    public static IReadOnlyList<IValidationRule> CreateModelRules(ElementBoundsRegistry bounds)
    {
        // The bounds are handed straight to ElementOutsideDrawingAreaRule, so a null is refused
        // here, before any rule is built.
        ArgumentNullException.ThrowIfNull(bounds);
        // The list order is the order findings come out in; reordering the list reorders what
        // users see.
        return
        [
            new MissingSymbolDefinitionRule(),
            new UnknownWireTypeRule(),
            new GhostDeviceRule(),
            new WirePinMismatchRule(),
            new TouchingUnboundWireEndRule(),
            new DefaultWireTypeRule(),
            new MixedColourSchemeRule(),
            new DuplicateDeviceTagsRule(),
            new OrphanContactsRule(),
            new OverAllocatedSlotsRule(),
            new DuplicatePlcAddressRule(),
            new DuplicateTerminalNumbersRule(),
            new ElementOutsideDrawingAreaRule(bounds),
            new PlcKindWithoutPatternRule(),
            new CoilWithoutContactsRule(),
            new PageNumberGapsRule(),
        ];
    }
}
