using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Bounds;

/// <summary>
/// Approximates a text element's bounds: every character is one average glyph
/// advance (<see cref="AverageWidthRatio"/> of the text height) wide, on a
/// single line, rotated by the element's quarter turns about its position.
/// </summary>
public sealed class TextElementBounds : IElementBounds
{
    /// <summary>
    /// Average glyph advance width as a fraction of the text height.
    /// </summary>
    public const double AverageWidthRatio = 0.6;

    /// <inheritdoc />
    public Type ElementType => typeof(TextElement);

    /// <inheritdoc />
    public Rect2D Compute(ElementBase element, PageContext ctx)
    {
        var text = (TextElement)element;
        return Of(text.Position, text.Text, text.HeightMm, text.RotationSteps);
    }

    /// <summary>
    /// The bounds of a line of the given text rotated by
    /// <paramref name="rotationSteps"/> quarter turns about
    /// <paramref name="position"/>.
    /// </summary>
    public static Rect2D Of(Point2D position, string text, double heightMm, int rotationSteps)
    {
        // Width is height times 0.6 per character on one line. A 5 mm high, 4 character text is 12
        // mm wide; an empty text gives zero width.
        double widthMm = AverageWidthRatio * heightMm * text.Length;
        var unrotated = new Rect2D(0d, 0d, widthMm, heightMm);
        // Reuses the symbol placement path with no mirroring, so rotation happens about the
        // position and the result encloses the rotated corners.
        var placement = new Placement(position, rotationSteps, false);
        return SymbolInstanceBounds.Of(unrotated, placement);
    }
}
