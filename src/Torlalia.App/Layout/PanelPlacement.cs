namespace Torlalia.App.Layout;

/// <summary>
/// One panel: the side it is on and, where it floats, the rectangle it floats in.
/// </summary>
public sealed record PanelPlacement(PanelSide Side, PanelBounds? FloatBounds)
{
    /// <summary>The default placement for a panel on <paramref name="side"/>, with no float rectangle.</summary>
    public static PanelPlacement On(PanelSide side) => new(side, null);

    /// <summary>The same placement on another side, keeping its float rectangle.</summary>
    public PanelPlacement MovedTo(PanelSide side) => this with { Side = side };

    /// <summary>The same placement with <paramref name="bounds"/> as its float rectangle.</summary>
    public PanelPlacement Floating(PanelBounds bounds) => this with { FloatBounds = bounds };
}
