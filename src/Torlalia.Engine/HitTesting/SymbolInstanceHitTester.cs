namespace Torlalia.Engine.HitTesting;

using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Bounds;
using Torlalia.Engine.Geometry;

/// <summary>
/// Hit test for symbol instances and their pins — SPEC §26, §40, §07.
///
/// <para>Every pin within tolerance of the click is reported as a
/// <see cref="HitKind.Pin"/> hit, followed by a
/// <see cref="HitKind.SymbolBody"/> hit when the body is within tolerance.
/// Pin positions come from <c>placement.Apply(pin.At)</c> and the body
/// rectangle from <see cref="SymbolInstanceBounds"/> — the symbol definition
/// is resolved through <see cref="PageContext.ResolveSymbol"/> purely to
/// enumerate pins, never mutated.</para>
/// </summary>
public sealed class SymbolInstanceHitTester : IElementHitTester
{
    public Type ElementType => typeof(SymbolInstance);

    public IEnumerable<HitResult> Test(ElementBase element, Point2D at, double toleranceMm, PageContext ctx)
    {
        SymbolInstance instance = (SymbolInstance)element;
        // Pins are yielded before the body, so a runner that keeps the first of equal distances
        // prefers the pin.
        SymbolDefinition definition = ctx.ResolveSymbol(instance.SymbolDefId);

        foreach (Pin pin in definition.Pins)
        {
            // Pin coordinates are in definition space, so the instance placement maps each one
            // onto the page before measuring.
            Point2D absolute = instance.Placement.Apply(pin.At);
            double distance = absolute.DistanceTo(at);
            if (distance <= toleranceMm)
            {
                yield return new HitResult(instance.Id, HitKind.Pin, pin.Id, distance);
            }
        }

        // The body is always tested, even when pins already hit, so one click can report a pin and
        // the body together.
        Rect2D body = SymbolInstanceBounds.Of(definition, instance.Placement);
        double bodyDistance = GeometryMath.DistancePointToRect(at, body);
        if (bodyDistance <= toleranceMm)
        {
            yield return new HitResult(instance.Id, HitKind.SymbolBody, null, bodyDistance);
        }
    }
}
