namespace Torlalia.Engine.HitTesting;

using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Bounds;
using Torlalia.Engine.Geometry;

/// <summary>
/// Hit test for free text labels — SPEC §26, §25, §42.
///
/// <para>The hit rectangle is the <see cref="TextElementBounds"/> estimate
/// of the text run. A candidate produces a <see cref="HitKind.Text"/> hit
/// when the point lies within the tolerance of that rectangle.</para>
/// </summary>
public sealed class TextElementHitTester : IElementHitTester
{
    public Type ElementType => typeof(TextElement);

    public IEnumerable<HitResult> Test(ElementBase element, Point2D at, double toleranceMm, PageContext ctx)
    {
        TextElement text = (TextElement)element;
        // The rectangle is an estimate from text length, height and rotation, not from measured
        // glyphs, so the clickable area can differ slightly from what is drawn.
        Rect2D rect = TextElementBounds.Of(text.Position, text.Text, text.HeightMm, text.RotationSteps);
        double distance = GeometryMath.DistancePointToRect(at, rect);
        if (distance <= toleranceMm)
        {
            yield return new HitResult(text.Id, HitKind.Text, null, distance);
        }
    }
}
