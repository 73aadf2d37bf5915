namespace Torlalia.Core.Symbols;

/// <summary>
/// Where an authored <see cref="SymbolText"/> sits relative to its anchor point.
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
    MiddleLeft,
    MiddleRight,
    BottomCentre,
    BottomLeft,
}
