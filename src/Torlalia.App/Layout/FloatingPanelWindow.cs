using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Torlalia.App.Layout;

/// <summary>
/// The window a floating panel's frame lives in while the layout floats it.
/// </summary>
public sealed class FloatingPanelWindow : Window
{
    /// <summary>Sent when the user lets go after moving or resizing the window.</summary>
    private const int WmExitSizeMove = 0x0232;

    private bool _closingForLayout;

    public FloatingPanelWindow(PanelFrame frame, PanelBounds bounds)
    {
        ArgumentNullException.ThrowIfNull(frame);
        Title = PanelNames.Of(frame.Id);
        WindowStyle = WindowStyle.ToolWindow;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.Manual;
        Left = bounds.Left;
        Top = bounds.Top;
        Width = bounds.Width;
        Height = bounds.Height;
        MinWidth = PanelLayout.MinFloatWidth;
        MinHeight = PanelLayout.MinFloatHeight;
        PanelReparenting.Detach(frame);
        Content = frame;
    }

    /// <summary>The window's rectangle once a move or resize has finished.</summary>
    public event Action<PanelBounds>? BoundsSettled;

    /// <summary>Escape pressed in the window and not used by the panel itself.</summary>
    public event Action? EscapePressed;

    /// <summary>The user closed the window; not raised by <see cref="CloseForLayout"/>.</summary>
    public event Action? DismissedByUser;

    /// <summary>Closes the window because the layout no longer floats its panel.</summary>
    public void CloseForLayout()
    {
        _closingForLayout = true;
        Close();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(OnMessage);
    }

    private IntPtr OnMessage(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (message == WmExitSizeMove)
            BoundsSettled?.Invoke(new PanelBounds(x: Left, y: Top, width: ActualWidth, height: ActualHeight));
        return IntPtr.Zero;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape && !e.Handled)
        {
            e.Handled = true;
            EscapePressed?.Invoke();
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // The frame is let go so the layout can dock it again.
        Content = null;
        base.OnClosed(e);
        if (!_closingForLayout)
            DismissedByUser?.Invoke();
    }
}
