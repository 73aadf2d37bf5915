using System.Windows;

namespace Torlalia.App.Views;

/// <summary>
/// The live windows hanging off one open document — the things that would otherwise keep
/// pointing at it after a new one is loaded.
/// </summary>
public sealed class DocumentWindows
{
    private readonly List<Window> _open = new();
    private readonly Dictionary<Window, IDisposable> _owned = new();

    public int Count => _open.Count;

    /// <summary>
    /// Hooks a pop-out window into the lifetime of the document. <paramref name="owned"/>
    /// is disposed when the window closes — which also forgets it via the Closed event,
    /// so Dispose-on-close and CloseAll never race into a double dispose.
    /// </summary>
    public void Track(Window window, IDisposable? owned = null)
    {
        ArgumentNullException.ThrowIfNull(window);

        if (owned != null)
        {
            // Only windows given something to own are recorded here; others are tracked for
            // closing only.
            _owned[window] = owned;
        }

        window.Closed += OnClosed;
        _open.Add(window);
    }

    /// <summary>
    /// Closes every tracked window — disposing whatever each one owns. Returns how many
    /// were closed.
    /// </summary>
    public int CloseAll()
    {
        int closed = _open.Count;
        // Iterates a copy because each Close runs OnClosed, which removes the window from the list
        // being walked.
        foreach (var window in _open.ToList())
        {
            window.Close();   // OnClosed still runs and disposes what the window owns
        }
        // Counts windows that actually left the list; a window whose Close was cancelled stays and
        // is not counted.
        return closed - _open.Count;
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        if (sender is not Window window)
        {
            return;
        }

        // Unsubscribes so a tracked window never keeps this tracker alive, and so a second Closed
        // cannot remove twice.
        window.Closed -= OnClosed;
        _open.Remove(window);
        // Remove-then-dispose means each owned object is disposed at most once, whichever path
        // closes the window.
        if (_owned.Remove(window, out var owned))
        {
            owned.Dispose();
        }
    }
}
