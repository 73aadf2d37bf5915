using System;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.ElementRenderers;

/// <summary>
/// Renders a <see cref="LocationOutline"/>: the rectangle as a black 0.25 mm outline, the area name inside its
/// top-left corner.
/// </summary>
public sealed class LocationOutlineRenderer : ElementRenderer<LocationOutline>
{
    /// <summary>The outline weight in mm.</summary>
    public const double WeightMm = 0.25;

    /// <summary>The name caption height in mm.</summary>
    public const double NameHeightMm = 3.5;

    /// <summary>The name inset from the top-left corner in mm.</summary>
    public const double NameInsetMm = 2;

    protected override void Render(LocationOutline element, RenderContext context, ISchematicRenderer renderer)
    {
        // The outline is drawn first so the name caption lands over it. A null fill leaves the
        // area's contents visible.
        renderer.DrawRect(element.Bounds, new StrokeSpec(RenderInk.Ink, WeightMm, LineStyle.Dashed), fillHex: null);
        // An empty name draws no caption, but the outline is still drawn.
        if (element.Name.Length == 0)
        {
            return;
        }
        renderer.DrawText(
            element.Name,
            NameAnchorOf(element),
            new TextSpec(NameHeightMm, TextAnchor.LeftBaseline, RenderInk.Ink, Bold: false));
    }

    /// <summary>The point the area name is drawn at: inset from the top-left corner, then shifted by the
    /// <see cref="LocationOutline.NameOffset"/> written when the name is displaced. Public so a hit test
    /// can find the caption.</summary>
    public static Point2D NameAnchorOf(LocationOutline element)
    {
        ArgumentNullException.ThrowIfNull(element);
        // A missing offset counts as zero, so an undisplaced name sits at the plain inset.
        var offset = element.NameOffset.GetValueOrDefault();
        // Y adds the caption height because text sits on its baseline. With Bounds at (100, 50)
        // and no offset, the anchor is (102, 55.5), so the caption's top is 2 mm inside the
        // corner.
        return new Point2D(
            element.Bounds.X + NameInsetMm + offset.X,
            element.Bounds.Y + NameInsetMm + NameHeightMm + offset.Y);
    }
}
