namespace Torlalia.Core.Symbols;

/// <summary>Stroke pattern of a line.</summary>
public enum LineStyle
{
    /// <summary>
    /// Solid is the default value of an uninitialised field.
    /// </summary>
    Solid,
    Dashed,
    DashDot,
}
