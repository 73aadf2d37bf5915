using System.Collections.Generic;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering;

/// <summary>The dash pattern of a <see cref="LineStyle"/>: alternating dash and gap lengths in
/// millimetres, empty for a solid stroke.</summary>
public static class LineStyles
{
    private static readonly double[] Solid = [];
    private static readonly double[] Dashed = [3.0, 1.5];
    /// <summary>
    /// One repeat is a 6 mm dash, 1.5 mm gap, 0.5 mm dot and 1.5 mm gap, 9.5 mm in all.
    /// </summary>
    private static readonly double[] DashDot = [6.0, 1.5, 0.5, 1.5];

    /// <summary>The dash pattern for <paramref name="style"/> in millimetres.</summary>
    public static IReadOnlyList<double> PatternMm(LineStyle style) => style switch
    {
        LineStyle.Dashed => Dashed,
        LineStyle.DashDot => DashDot,
        _ => Solid,
    };
}
