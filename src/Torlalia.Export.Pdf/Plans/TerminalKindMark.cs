using Torlalia.Core.Devices;
using Torlalia.Core.Geometry;
using Torlalia.Rendering;

namespace Torlalia.Export.Pdf.Plans;

/// <summary>The mark a terminal's kind is told apart by on a plan; kinds without one draw nothing.</summary>
internal static class TerminalKindMark
{
    public static void Draw(ISchematicRenderer renderer, TerminalKind kind, double centreXMm, double bandTopMm)
    {
        var stroke = new StrokeSpec(RenderInk.Ink, 0.25);
        // Kinds not listed here fall through and draw no mark.
        switch (kind)
        {
            case TerminalKind.Earth: Earth(renderer, centreXMm, bandTopMm, stroke); break;
            case TerminalKind.Disconnect: Blade(renderer, centreXMm, bandTopMm, stroke); break;
            case TerminalKind.Fused: Fuse(renderer, centreXMm, bandTopMm, stroke); break;
        }
    }

    /// <summary>The earth mark — one bar per listed width, spaced evenly down 2.4 mm.</summary>
    private static void Earth(ISchematicRenderer renderer, double centreXMm, double bandTopMm, StrokeSpec stroke)
    {
        var widths = TerminalPlanLayout.EarthBarWidthsMm;
        var topMm = bandTopMm + TerminalPlanLayout.MarkInsetMm;
        // With three bars the gap is 1.2 mm. A single bar sits at the top, and the Math.Max keeps
        // the divisor from reaching zero.
        var gapMm = 2.4 / Math.Max(widths.Count - 1, 1);
        for (var index = 0; index < widths.Count; index++)
        {
            var at = topMm + index * gapMm;
            renderer.DrawLine(
                new Point2D(centreXMm - widths[index] / 2, at),
                new Point2D(centreXMm + widths[index] / 2, at),
                stroke);
        }
    }

    /// <summary>The fuse — an open rectangle crossed by the conductor.</summary>
    private static void Fuse(ISchematicRenderer renderer, double centreXMm, double bandTopMm, StrokeSpec stroke)
    {
        var topMm = bandTopMm + TerminalPlanLayout.MarkInsetMm;
        const double heightMm = 2.4;

        // The bar crossing past the rectangle on both sides — the wire-through.
        var barY = topMm + heightMm / 2;
        renderer.DrawLine(
            new Point2D(centreXMm - 3, barY),
            new Point2D(centreXMm + 3, barY),
            stroke);
        // The rectangle is drawn after the bar, so its outline lies over the bar's middle.
        renderer.DrawRect(new Rect2D(centreXMm - TerminalPlanLayout.FuseBodyWidthMm / 2, topMm, TerminalPlanLayout.FuseBodyWidthMm, heightMm), stroke);
    }

    /// <summary>The test-disconnect link's blade — one diagonal stroke, foot bottom-left to head top-right.</summary>
    private static void Blade(ISchematicRenderer renderer, double centreXMm, double bandTopMm, StrokeSpec stroke)
    {
        var topMm = bandTopMm + TerminalPlanLayout.MarkInsetMm;
        // The stroke is inset 0.8 mm from both the top and the bottom of a 4 mm span.
        var bottomMm = bandTopMm + TerminalPlanLayout.KindBandMm - TerminalPlanLayout.MarkInsetMm;

        const double half = TerminalPlanLayout.BladeWidthMm / 2;
        renderer.DrawLine(
            new Point2D(centreXMm - half, bottomMm),
            new Point2D(centreXMm + half, topMm),
            stroke);
    }
}
