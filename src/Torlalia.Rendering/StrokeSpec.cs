using Torlalia.Core.Symbols;

namespace Torlalia.Rendering;

/// <summary>How a stroke is drawn: a colour and a weight in millimetres, plus the dash pattern
/// shared with wire styles (the identical vocabulary as the wire-style line style).</summary>
public readonly record struct StrokeSpec(string ColourHex, double WeightMm, LineStyle Style = LineStyle.Solid);
