namespace Torlalia.App.Layout;

/// <summary>
/// A floating panel's rectangle in device-independent pixels: left, top, width and height. Free of
/// <c>System.Windows</c>, so the layout policy is checked without a desktop.
/// </summary>
public readonly record struct PanelBounds
{
    public PanelBounds(double x, double y, double width, double height)
    {
        Left = x;
        Top = y;
        Width = width;
        Height = height;
    }

    public double Left { get; }

    public double Top { get; }

    public double Width { get; }

    public double Height { get; }

    /// <summary>Every value finite and the size positive — what a half-finished resize is not.</summary>
    public bool IsWellFormed =>
        double.IsFinite(Left) && double.IsFinite(Top) && double.IsFinite(Width) && double.IsFinite(Height)
        && Width > 0 && Height > 0;

    /// <summary>
    /// These bounds grown to at least the minimum size, no larger than the screen, and moved so that
    /// at least <paramref name="minimumVisible"/> of them stays on <paramref name="screen"/> each way.
    /// </summary>
    public PanelBounds ClampInto(PanelBounds screen, double minWidth, double minHeight, double minimumVisible)
    {
        double width = Math.Min(Math.Max(Width, minWidth), Math.Max(screen.Width, minWidth));
        double height = Math.Min(Math.Max(Height, minHeight), Math.Max(screen.Height, minHeight));
        // A window may hang off an edge, but never by more than all but the visible strip.
        double visibleX = Math.Min(minimumVisible, Math.Min(width, screen.Width));
        double visibleY = Math.Min(minimumVisible, height);
        double left = Math.Clamp(Left, screen.Left - width + visibleX, screen.Left + screen.Width - visibleX);
        // The top is kept on the screen, so the title bar can always be grabbed.
        double top = Math.Clamp(Top, screen.Top, Math.Max(screen.Top, screen.Top + screen.Height - visibleY));
        return new PanelBounds(left, top, width, height);
    }
}
