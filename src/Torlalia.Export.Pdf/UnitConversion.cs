using PdfSharp.Drawing;
using XPoint = PdfSharp.Drawing.XPoint;
using XRect = PdfSharp.Drawing.XRect;
using XUnit = PdfSharp.Drawing.XUnit;

namespace Torlalia.Export.Pdf;

/// <summary>
/// The conversion from a schematic millimetre <em>to</em> a PDF point (1/72&#160;inch), in one place.
/// </summary>
/// <remarks>
/// Every length is kept in millimetres, and PDFsharp draws in points. The conversion is
/// <see cref="XUnit.FromMillimeter"/>, so no conversion factor is written out anywhere.
/// </remarks>
internal static class UnitConversion
{
    /// <summary>A length in millimetres, in points (1/72&#160;inch), as PDFsharp draws.</summary>
    public static double ToPoints(double millimetres) => XUnit.FromMillimeter(millimetres).Point;

    /// <summary>A length in millimetres, as a PDFsharp unit.</summary>
    public static XUnit Unit(double millimetres) => XUnit.FromMillimeter(millimetres);

    /// <summary>A drawing point, converted.</summary>
    public static XPoint Point(Torlalia.Core.Geometry.Point2D at) => new(ToPoints(at.X), ToPoints(at.Y));

    /// <summary>A sheet rectangle, converted.</summary>
    public static XRect Rect(Torlalia.Core.Geometry.Rect2D rect) =>
        new(ToPoints(rect.X), ToPoints(rect.Y), ToPoints(rect.Width), ToPoints(rect.Height));

    /// <summary>The bounding box of a circle, converted.</summary>
    public static XRect Bounds(Torlalia.Core.Geometry.Point2D centre, double radiusMm) => new(
        ToPoints(centre.X - radiusMm),
        ToPoints(centre.Y - radiusMm),
        ToPoints(2 * radiusMm),
        ToPoints(2 * radiusMm));
}
