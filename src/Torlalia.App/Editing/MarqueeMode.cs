namespace Torlalia.App.Editing;

/// <summary>How a rectangular area-select picks elements.</summary>
public enum MarqueeMode
{
    /// <summary>Elements lying wholly inside the rectangle.</summary>
    Enclose,

    /// <summary>Any element the rectangle meets.</summary>
    Crossing,
}
