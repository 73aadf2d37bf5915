/*
 * Converts an A-series page size and orientation into width and height in millimetres.
 */
namespace Torlalia.Core.Documents;

public static class PageSizeExtensions
{
    /// <summary>Millimetres, with orientation applied.</summary>
    public static (double WidthMm, double HeightMm) Dimensions(this PageSize size, PageOrientation orientation)
    {
        // Base sizes are portrait, shorter side first; an undefined enum value throws
        // ArgumentOutOfRangeException.
        var (w, h) = size switch
        {
            PageSize.A4 => (210.0, 297.0),
            PageSize.A3 => (297.0, 420.0),
            PageSize.A2 => (420.0, 594.0),
            PageSize.A1 => (594.0, 841.0),
            PageSize.A0 => (841.0, 1189.0),
            _ => throw new ArgumentOutOfRangeException(nameof(size)),
        };
        // Landscape swaps the pair, so A3 landscape gives 420 by 297.
        return orientation == PageOrientation.Landscape ? (WidthMm: h, HeightMm: w) : (WidthMm: w, HeightMm: h);
    }
}
