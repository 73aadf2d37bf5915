using System.Globalization;
using PdfSharp.Drawing;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.Export.Pdf;

/// <summary>
/// The paint as PDFsharp holds it — the only place a PDF colour becomes a
/// <see cref="XColor"/>.
/// </summary>
internal static class PdfInk
{
    /// <summary>An unfilled line.</summary>
    public static XPen Pen(StrokeSpec stroke)
    {
        var pen = new XPen(
                Colour(stroke.ColourHex),
                UnitConversion.ToPoints(stroke.WeightMm))
            { LineCap = XLineCap.Flat, LineJoin = XLineJoin.Miter };

        // A dash is given as a ratio of the stroke weight, so the millimetre pattern is divided
        // by the weight.
        var dashRatios = DashPattern(stroke.Style, stroke.WeightMm);
        if (dashRatios is not null) pen.DashPattern = dashRatios;
        return pen;
    }

    /// <summary>A filled region.</summary>
    public static XBrush Brush(string colourHex) => new XSolidBrush(Colour(colourHex));

    /// <summary>
    /// A PDF colour as a PDFsharp one, with its alpha preserved and a missing colour reported.
    /// </summary>
    public static XColor Colour(string colourHex)
    {
        var hex = colourHex.AsSpan().Trim();
        if (hex is ['#', ..]) hex = hex[1..];
        // Only six or eight hex digits after an optional '#' are accepted; any other length, or
        // digits that do not parse, gives the missing colour instead of throwing.
        if (hex is not ([_, _, _, _, _, _] or [_, _, _, _, _, _, _, _]) ||
            !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            return MissingColour;

        // Eight digits are read as AARRGGBB and six as opaque RRGGBB, so "80FF0000" gives alpha
        // 128 with red 255.
        var alpha = hex.Length == 8 ? (byte)(value >> 24) : 255;
        return XColor.FromArgb(alpha, (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }

    // Magenta, so that an unreadable colour stands out on the sheet.
    private static readonly XColor MissingColour = XColor.FromArgb(255, 0, 255);

    private static double[]? DashPattern(LineStyle style, double weightMm)
    {
        var mm = LineStyles.PatternMm(style);
        // With no pattern, or a weight of zero or less, the pen stays solid, and a division by
        // zero is avoided.
        if (mm.Count == 0 || weightMm <= 0) return null;
        var ratios = new double[mm.Count];
        // For example, a 3 mm dash on a 0.5 mm stroke becomes a ratio of 6.
        for (var i = 0; i < mm.Count; i++) ratios[i] = mm[i] / weightMm;
        return ratios;
    }
}
