/*
 * Reports a junction hit when the point lies within tolerance of the junction's position, yielding
 * at most one hit whose distance feeds HitRanking.
 */
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using System;
using System.Collections.Generic;

namespace Torlalia.Engine.HitTesting;

/// <summary>Hit-tests a junction dot: circular, distance 0 at the centre (1.3.8).</summary>
public sealed class JunctionHitTester : IElementHitTester
{
    public Type ElementType => typeof(Junction);

    public IEnumerable<HitResult> Test(ElementBase element, Point2D at, double toleranceMm, PageContext ctx)
    {
        // The registry looks up testers by exact runtime type, so this cast only receives Junction
        // elements.
        var junction = (Junction)element;
        double distance = junction.Position.DistanceTo(at);
        if (distance <= toleranceMm)
        {
            yield return new HitResult(junction.Id, HitKind.Junction, null, distance);
        }
    }
}
