using System;
using System.Collections.Generic;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.ElementRenderers;

/// <summary>
/// Lays out a wire's number caption: the one attribute text of a wire — its centred 2.5 mm caption 1.5 mm above
/// its longest segment, shifted by the element's nudge. Renderer and hit tester share this so the rendered text and
/// tappable area agree.
/// </summary>
public static class WireNumberLayout
{
    /// <summary>The attribute key for the wire number, the address its label-hide toggle targets.</summary>
    public const string Key = "WireNumber";

    /// <summary>The text slot for a wire number on a schematic wire, or <c>null</c> while the wire carries no
    /// number or has fewer than two vertices.</summary>
    public static AttributeText? For(Wire wire)
    {
        ArgumentNullException.ThrowIfNull(wire);
        // This is the same two-vertex minimum the renderer uses, so no caption exists for an
        // undrawn wire.
        if (string.IsNullOrEmpty(wire.WireNumber) || wire.Vertices.Count < 2)
        {
            return null;
        }
        var midpoint = LongestSegmentMidpoint(wire.Vertices);
        // Subtracting the gap moves the caption toward smaller Y, the side the summary calls
        // above.
        var at = new Point2D(midpoint.X, midpoint.Y - WireRenderer.WireNumberGapMm);
        // The nudge is added after the gap, so it shifts the caption from its default spot.
        if (wire.WireNumberOffset is { } offset)
        {
            at = new Point2D(at.X + offset.X, at.Y + offset.Y);
        }
        return new AttributeText(Key, at, TextAnchor.TopCentre, WireRenderer.WireNumberHeightMm, wire.WireNumber);
    }

    /// <summary>The midpoint of the longest segment — first on a tie, so the anchor is deterministic.</summary>
    private static Point2D LongestSegmentMidpoint(IReadOnlyList<Point2D> vertices)
    {
        int index = 0;
        // Seeding from the first segment needs at least two vertices, which the caller guarantees.
        double longest = vertices[0].DistanceTo(vertices[1]);
        for (int i = 1; i < vertices.Count - 1; i++)
        {
            double distance = vertices[i].DistanceTo(vertices[i + 1]);
            // The strict comparison keeps the first segment on a tie. For vertices (0,0), (10,0),
            // (10,20), the second segment wins and the midpoint is (10,10).
            if (distance > longest)
            {
                longest = distance;
                index = i;
            }
        }
        var a = vertices[index];
        var b = vertices[index + 1];
        return new Point2D((a.X + b.X) / 2, (a.Y + b.Y) / 2);
    }
}
