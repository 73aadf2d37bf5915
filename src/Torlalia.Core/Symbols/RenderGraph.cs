using Torlalia.Core.Geometry;

namespace Torlalia.Core.Symbols;

/// <summary>A child attribute text slot keyed by AttributeDef.Key.</summary>
public sealed record AttributeSlot(string Key, Point2D At, double HeightMm, TextAnchor Anchor);

/// <summary>One drawn primitive.</summary>
public abstract record GraphicPrimitive(double WeightMm);

/// <summary>
/// The style defaults to solid, and the weight is passed through to the base record.
/// </summary>
public sealed record LinePrimitive(Point2D A, Point2D B, double WeightMm, LineStyle Style = LineStyle.Solid)
    : GraphicPrimitive(WeightMm);
