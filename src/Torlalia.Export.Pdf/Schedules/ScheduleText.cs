using Torlalia.Export.Pdf.Fonts;
using Torlalia.Rendering;
using PdfSharp.Drawing;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>A page's fonts, and the measuring and fitting of table strings.</summary>
internal sealed class ScheduleText
{
    /// <summary>
    /// Blank cells and cut text use these two marks, so a column of blanks still reads as a table
    /// and a cut reads as deliberate.
    /// </summary>
    public const string EmDash = "—";    // A blank cell, so a run of them still reads as a table.
    public const string Ellipsis = "…";  // A cut-off run, so the loss reads as deliberate.

    private readonly XGraphics _graphics;
    private readonly Dictionary<(double Cap, bool Bold), XFont> _fonts = new();

    public ScheduleText(XGraphics graphics)
    {
        ArgumentNullException.ThrowIfNull(graphics);

        // Fonts are registered before the first XFont is built from them.
        PdfFontRegistry.EnsureRegistered();
        _graphics = graphics;
    }

    /// <summary>Blank text as an em dash, anything else as it stands.</summary>
    public static string OrEmpty(string? text) => string.IsNullOrWhiteSpace(text) ? EmDash : text;

    /// <summary>
    /// Measured in points and divided by the points in one millimetre, so about 2.835 pt comes back
    /// as 1 mm.
    /// </summary>
    public double WidthMm(string text, double capHeightMm, bool bold)    // Zero for nothing to measure.
        => string.IsNullOrEmpty(text) ? 0 : _graphics.MeasureString(text, Font(capHeightMm, bold)).Width / UnitConversion.ToPoints(1);

    /// <summary>The text as drawn, cut with an ellipsis once it no longer fits.</summary>
    /// <remarks>Where not even the ellipsis fits, the result is empty.</remarks>
    public string Fit(string text, double capHeightMm, bool bold, double maxWidthMm)
    {
        if (string.IsNullOrEmpty(text) || WidthMm(text, capHeightMm, bold) <= maxWidthMm) return text;

        // A prefix's width grows with its length, so the longest that still fits is found by
        // bisection rather than shortened by hand — about a dozen measurements, not one per glyph.
        var longest = 0;
        // The full text has already failed, so the search covers prefix lengths 1 to Length − 1.
        // longest is the longest prefix known to fit, with 0 meaning none yet.
        var low = 1;
        var high = text.Length - 1;
        while (low <= high)
        {
            var probe = (low + high) / 2;
            // A fitting probe raises the floor and a failing one lowers the ceiling. This depends
            // on width never shrinking as the prefix grows.
            if (WidthMm(Cut(text, probe), capHeightMm, bold) <= maxWidthMm) (longest, low) = (probe, probe + 1);
            else high = probe - 1;
        }

        // A cut that came out as the ellipsis alone is not counted as fitted. This happens when a
        // one-glyph prefix lost its high surrogate, and such a cut falls through to the
        // bare-ellipsis check.
        if (longest > 0 && Cut(text, longest) is { Length: > 1 } fitted) return fitted;
        return WidthMm(Ellipsis, capHeightMm, bold) <= maxWidthMm ? Ellipsis : string.Empty;
    }

    /// <summary>The first <paramref name="length"/> glyphs, then <see cref="Ellipsis"/> — backing
    /// the cut off a surrogate pair rather than leaving its high half to the ellipsis.</summary>
    private static string Cut(string text, int length)
    {
        // For example, a length of 3 that ends on a high surrogate drops to 2, so the pair is
        // dropped whole.
        if (length > 0 && char.IsHighSurrogate(text[length - 1])) length--;   // Its low half, if any, went with it.
        return text[..length] + Ellipsis;
    }

    /// <summary>
    /// Fonts are cached per exact cap height and weight, so one page builds each size only once.
    /// </summary>
    public XFont Font(double capHeightMm, bool bold) => _fonts.TryGetValue((capHeightMm, bold), out var cached)
        ? cached
        : _fonts[(capHeightMm, bold)] = PdfFontRegistry.Font(capHeightMm, bold);
}
