namespace Torlalia.Core.Symbols;

/// <summary>
/// Where an authored <see cref="AttributeSlot"/> sits relative to its anchor point.
/// </summary>
public enum TextAnchor
{
    /// <summary>
    /// LeftBaseline is the default value of an uninitialised field.
    /// </summary>
    LeftBaseline,
    CentreBaseline,
    RightBaseline,
    TopLeft,
    TopCentre,
    /// <summary>The middle of the text's left edge sits on the anchor.</summary>
    MiddleLeft,
    /// <summary>The middle of the text's right edge sits on the anchor.</summary>
    MiddleRight,
    /// <summary>The text sits on the anchor, centred on it.</summary>
    BottomCentre,
    /// <summary>The text sits on the anchor, starting at it.</summary>
    BottomLeft,
}
