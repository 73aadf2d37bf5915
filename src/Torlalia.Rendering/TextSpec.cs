using Torlalia.Core.Symbols;

namespace Torlalia.Rendering;

/// <summary>A span of text's face: its height in millimetres, its nine-grid anchor, its colour,
/// and its weight.</summary>
public readonly record struct TextSpec(
    double HeightMm,
    TextAnchor Anchor,
    string ColourHex = RenderInk.Ink,
    bool Bold = false)
{
    /// <summary>Line height as a multiple of <see cref="HeightMm"/>: Arial's 1.15 em line over its
    /// 0.716 cap ratio.</summary>
    public double LineSpacing { get; init; } = 1.6;

    /// <summary>Quarter turns clockwise (y down) about the anchor point.</summary>
    public int RotationSteps { get; init; }
}
