using Torlalia.Core.Geometry;

namespace Torlalia.Core.Documents;

/// <summary>A drawing note.</summary>
public sealed class TextElement : ElementBase
{
    /// <summary>
    /// Rotation is not taken here and starts at zero quarter turns.
    /// </summary>
    internal TextElement(ElementId id, Point2D position, string text, double heightMm)
        : base(id)
    {
        Position = position;
        Text = text;
        HeightMm = heightMm;
    }

    /// <summary>The text position.</summary>
    public Point2D Position { get; internal set; }

    /// <summary>The note text.</summary>
    public string Text { get; internal set; }

    /// <summary>Text height in millimetres.</summary>
    public double HeightMm { get; internal set; }

    /// <summary>Rotation in quarter turns.</summary>
    public int RotationSteps { get; internal set; }
}
