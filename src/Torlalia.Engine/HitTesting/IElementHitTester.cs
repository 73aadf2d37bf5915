/*
 * Declares the hit categories and a tester contract, keyed by element type, that yields any hits
 * within a millimetre tolerance of a point.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.HitTesting;

public enum HitKind
{
    Pin,
    Wire,
    Junction,
    SymbolBody,
    Text,
    PageLinkArrow,
    LocationOutline
}

public interface IElementHitTester
{
    Type ElementType { get; }
    IEnumerable<HitResult> Test(ElementBase element, Point2D at, double toleranceMm, PageContext ctx);
}
