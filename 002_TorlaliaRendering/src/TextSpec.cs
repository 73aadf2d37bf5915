using Torlalia.Core.Symbols;

namespace Torlalia.Rendering;

/// <summary>A span of text's face: its height in millimetres, its nine-grid anchor, its colour,
/// and its weight.</summary>
public readonly record struct TextSpec(
    double HeightMm,
    TextAnchor Anchor,
    string ColourHex,
    bool Bold = false);
