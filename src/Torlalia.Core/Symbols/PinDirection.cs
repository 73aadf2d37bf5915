namespace Torlalia.Core.Symbols;

/// <summary>
/// Direction in which a pin points outward.
/// </summary>
public enum PinDirection
{
    /// <summary>
    /// Up is the default value; order differs from LinkDirection, so the two cannot be cast to each
    /// other by number.
    /// </summary>
    Up,
    Down,
    Left,
    Right,
}
