using System.Threading;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace Torlalia.Export.Pdf.Fonts;

/// <summary>
/// Font support for the PDF renderer.
/// </summary>
/// <remarks>
/// <para>
/// Arial is the drawing's family. Nothing here extends PdfSharp: the drawing pipeline is the existing
/// <c>PdfSharpRenderer</c>, only the resolver behind it changes. The resolver is keyed by family name and
/// answers for Arial alone.
/// </para>
/// </remarks>
public static class PdfFontRegistry
{
    /// <summary>
    /// The family the resolver answers for.
    /// </summary>
    public const string FamilyName = "Arial";

    /// <summary>
    /// The cap-height ratio used where the measured metrics report nothing.
    /// </summary>
    public const double FallbackCapHeightRatio = 0.716;

    /// <summary>The em size the cap ratio is measured at, so the measurement stays unit-free.</summary>
    private const double ProbeEmSize = 100.0;

    private static readonly Lock Gate = new();
    private static readonly Lazy<double> RegularRatio = new(
        () => MeasureCapHeightRatio(XFontStyleEx.Regular),
        LazyThreadSafetyMode.ExecutionAndPublication);
    private static readonly Lazy<double> BoldRatio = new(
        () => MeasureCapHeightRatio(XFontStyleEx.Bold),
        LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// Installs the resolver, once. Safe to call repeatedly; a host embedding this library and managing
    /// its own resolver keeps it, since the install only happens when none is set.
    /// </summary>
    public static void EnsureRegistered()
    {
        // This check needs no lock; an existing resolver, including one set by the host, is never
        // replaced.
        if (GlobalFontSettings.FontResolver is not null)
        {
            return;
        }

        using var _ = Gate.EnterScope();
        // The null check is repeated under the lock, so two racing callers cannot both install a
        // resolver.
        GlobalFontSettings.FontResolver ??= new WindowsArialFontResolver();
    }

    /// <summary>
    /// The ratio of the registered Arial's cap height to its em for the given weight, measured once per
    /// weight from the face's own metrics.
    /// </summary>
    /// <returns>The measured ratio, or <see cref="FallbackCapHeightRatio"/> where the metrics report nothing.</returns>
    public static double CapHeightRatio(bool bold) => bold ? BoldRatio.Value : RegularRatio.Value;

    /// <summary>
    /// A font at the requested cap height, so the caller's sizing holds whichever face resolves.
    /// </summary>
    internal static XFont Font(double capHeightMm, bool bold)
    {
        EnsureRegistered();
        // The em size is scaled up from the requested cap height: a 2.5 mm cap at a 0.716 ratio
        // needs an em of about 3.49 mm.
        return new XFont(FamilyName, UnitConversion.ToPoints(capHeightMm / CapHeightRatio(bold)),
            bold ? XFontStyleEx.Bold : XFontStyleEx.Regular,
            new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode));
    }

    /// <summary>
    /// Cap height over em: the metrics carry units-per-em and cap height directly, so the measured
    /// ratio is unit-free. <see cref="FallbackCapHeightRatio"/> stands where it reports nothing.
    /// </summary>
    private static double MeasureCapHeightRatio(XFontStyleEx style)
    {
        // The resolver is registered before measuring so the probe font resolves through it, and
        // not through whatever the host supplies later.
        EnsureRegistered();
        var metrics = new XFont(FamilyName, ProbeEmSize, style).Metrics;
        // Missing or non-positive metrics fall back to the fixed ratio, which also avoids a
        // division by zero.
        return metrics is null || metrics.UnitsPerEm <= 0 || metrics.CapHeight <= 0
            ? FallbackCapHeightRatio
            : (double)metrics.CapHeight / metrics.UnitsPerEm;
    }
}

/// <summary>
/// Arial read from the host's own font folder, one <c>.ttf</c> file per face.
/// </summary>
/// <remarks>
/// Only Arial is resolved here; any other family is left unresolved, and a face whose file is missing
/// yields no data.
/// </remarks>
internal sealed class WindowsArialFontResolver : IFontResolver, IFontResolverMarker
{
    /// <summary>The designated family's registered name.</summary>
    public const string FamilyName = PdfFontRegistry.FamilyName;

    private static readonly string FontDirectory =
        Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

    private const string Regular = "arial.ttf";
    private const string Bold = "arialbd.ttf";
    private const string Italic = "ariali.ttf";
    private const string BoldItalic = "arialbi.ttf";

    /// <inheritdoc/>
    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        // The family name is compared case-insensitively, so "arial" resolves as well.
        if (!string.Equals(familyName, FamilyName, StringComparison.OrdinalIgnoreCase))
        {
            // Only Arial is resolved here.
            return null;
        }

        var face = (isBold, isItalic) switch
        {
            (false, false) => Regular,
            (true, false) => Bold,
            (false, true) => Italic,
            (true, true) => BoldItalic,
        };
        return new FontResolverInfo(face);
    }

    /// <inheritdoc/>
    public byte[]? GetFont(string faceName)
    {
        var path = Path.Combine(FontDirectory, faceName);
        // A missing face file yields null and not an exception; the caller decides what happens
        // next.
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    /// <summary>
    /// The regular face's full path, for hosts that need it directly rather than through a
    /// <see cref="PdfSharp.Drawing.XFont"/>.
    /// </summary>
    public static string RegularFacePath => Path.Combine(FontDirectory, Regular);
}
