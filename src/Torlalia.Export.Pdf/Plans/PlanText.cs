using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Export.Pdf.Schedules;
using Torlalia.Rendering;
using PdfSharp.Drawing;

namespace Torlalia.Export.Pdf.Plans;

/// <summary>Text on a plan — upright through the <see cref="ISchematicRenderer"/>, and vertical,
/// reading upward, drawn directly on the page.</summary>
internal sealed class PlanText
{
    private const double RotationDeg = -90;   // Turns the text's x axis onto −y, ie reads up the page.

    private readonly XGraphics _graphics;
    private readonly ISchematicRenderer _renderer;
    private readonly ScheduleText _text;

    public PlanText(XGraphics graphics, ISchematicRenderer renderer, ScheduleText text)
    {
        ArgumentNullException.ThrowIfNull(graphics);
        ArgumentNullException.ThrowIfNull(renderer);
        ArgumentNullException.ThrowIfNull(text);

        _graphics = graphics;
        _renderer = renderer;
        _text = text;
    }

    /// <remarks>Zero for nothing to measure.</remarks>
    public double LengthMm(string text, double capHeightMm, bool bold) => _text.WidthMm(text, capHeightMm, bold);

    /// <remarks>The cut <see cref="ScheduleText.Fit"/> makes, with its ellipsis.</remarks>
    public string Fit(string text, double capHeightMm, bool bold, double maxLengthMm) => _text.Fit(text, capHeightMm, bold, maxLengthMm);

    /// <summary>Upright black text through the renderer.</summary>
    public void Upright(string text, Point2D at, double capHeightMm, TextAnchor anchor, bool bold = false)
        => _renderer.DrawText(text, at, new TextSpec(capHeightMm, anchor, RenderInk.Ink, bold));

    /// <summary>One run turned a quarter turn to read upward, on the baseline
    /// <c>x = <paramref name="baselineXMm"/></c>, starting at, ending at or centred on
    /// <c>y = <paramref name="anchorYMm"/></c> as <paramref name="run"/> says.</summary>
    public void Vertical(string text, double baselineXMm, double anchorYMm, VerticalRun run, double capHeightMm, bool bold = false)
    {
        // The negated comparison also rejects a NaN cap height.
        if (string.IsNullOrEmpty(text) || !(capHeightMm > 0)) return;

        var font = _text.Font(capHeightMm, bold);
        var width = LengthMm(text, capHeightMm, bold);

        double rotationPoint;
        switch (run)
        {
            // The −90° turn makes the text run toward smaller y. Starting a width further down
            // therefore ends the text on the anchor.
            case VerticalRun.EndsAt: rotationPoint = anchorYMm + width; break;       // Ending on the anchor.
            case VerticalRun.CentredOn: rotationPoint = anchorYMm + width / 2; break;  // Half either side of it.
            default: rotationPoint = anchorYMm; break;                            // Starting on it.
        }

        // The millimetre point becomes the page point that the rotation pivots on.
        var at = UnitConversion.Point(new Point2D(baselineXMm, rotationPoint));
        // The rotation is saved and restored so it never carries into later drawing on this page.
        var state = _graphics.Save();
        _graphics.RotateAtTransform(RotationDeg, at);
        _graphics.DrawString(text, font, PdfInk.Brush(RenderInk.Ink), at, XStringFormats.BaseLineLeft);
        _graphics.Restore(state);
    }
}
