using System.Windows;

namespace Torlalia.App.Layout;

/// <summary>Where the floating panels are allowed to be.</summary>
public static class VirtualScreen
{
    /// <summary>
    /// Every connected monitor, as one rectangle, so a panel may float on a second display.
    /// </summary>
    public static PanelBounds Current => new(
        SystemParameters.VirtualScreenLeft,
        SystemParameters.VirtualScreenTop,
        SystemParameters.VirtualScreenWidth,
        SystemParameters.VirtualScreenHeight);
}
