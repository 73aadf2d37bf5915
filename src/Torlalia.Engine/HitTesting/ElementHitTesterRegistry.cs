using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using System;
using System.Collections.Generic;

namespace Torlalia.Engine.HitTesting;

/// <summary>
/// Maps each concrete ElementBase type to the tester registered for it.
/// A cache miss on Test throws - a new element type with no tester is a bug to fix now.
/// </summary>
public sealed class ElementHitTesterRegistry
{
    /// <summary>Creates a registry with every V1 element type's tester registered.</summary>
    public static ElementHitTesterRegistry CreateDefault()
    {
        // Each tester is keyed by its exact element type, so the order of these calls does not
        // matter; adding a second tester for the same type throws.
        var registry = new ElementHitTesterRegistry();
        registry.Register(new SymbolInstanceHitTester());
        registry.Register(new WireHitTester());
        registry.Register(new JunctionHitTester());
        registry.Register(new TextElementHitTester());
        registry.Register(new PageLinkArrowHitTester());
        registry.Register(new LocationOutlineHitTester());
        return registry;
    }

    /// <summary>
    /// Registers a tester for a concrete element type, keying off tester.ElementType.
    /// Throws if that type already has a tester - registration is additive, never replacing.
    /// </summary>
    public void Register(IElementHitTester tester)
    {
        // TryAdd leaves the first tester in place on a duplicate, which is why this throws
        // instead.
        if (!_testers.TryAdd(tester.ElementType, tester))
        {
            throw new InvalidOperationException(
                $"A hit tester for {tester.ElementType.Name} is already registered.");
        }
    }

    /// <summary>
    /// Runs the tester registered for element's runtime type and returns its zero-or-more hits.
    /// Throws an InvalidOperationException for a type with no registered tester.
    /// </summary>
    public IEnumerable<HitResult> Test(ElementBase element, Point2D at, double toleranceMm, PageContext ctx)
    {
        // The lookup uses the exact runtime type, so a subclass of a registered type has no tester
        // of its own and throws.
        if (!_testers.TryGetValue(element.GetType(), out var tester))
        {
            throw new InvalidOperationException(
                $"No hit tester registered for {element.GetType().Name}.");
        }

        // A tester may yield several hits for one element, or none.
        return tester.Test(element, at, toleranceMm, ctx);
    }

    private readonly Dictionary<Type, IElementHitTester> _testers = new();
}
