using System.Windows;
using System.Windows.Controls;

namespace Torlalia.App.Layout;

/// <summary>
/// The only place a panel is moved between containers.
/// </summary>
/// <remarks>
/// WPF gives a child exactly one parent at a time, and its parent is whichever container last
/// assigned it one: a <c>Panel</c>'s <c>Children</c>, a <c>Decorator</c>'s <c>Child</c>, a
/// <c>ContentControl</c>'s <c>Content</c>, or an <c>ItemsControl</c>'s items.  There is no
/// "move" API, so reparenting is always the same two steps — clear the old container, then add
/// to the new one — and doing them by hand at each site is how a panel ends up in two places at
/// once (``Children.Add`` throws "child already has a parent" and the layout is half-applied).
/// </remarks>
public static class PanelReparenting
{
    /// <summary>Removes <paramref name="child"/> from whatever container currently holds it.</summary>
    /// <remarks>
    /// A no-op for an unparented child, and for a container this cannot be cleared through —
    /// detaching anything is never a reason for the layout to throw.
    /// </remarks>
    public static void Detach(FrameworkElement child)
    {
        ArgumentNullException.ThrowIfNull(child);

        // The Decorator and content cases act only when the child really is the content, so a
        // stale Parent never clears something else.
        switch (child.Parent)
        {
            case Panel panel:
                panel.Children.Remove(child);
                break;

            case Decorator { Child: var decorated } single when ReferenceEquals(decorated, child):
                single.Child = null;
                break;

            // ContentPresenter is checked before ContentControl; it is not a ContentControl, so
            // without this case its content would be left attached.
            case ContentPresenter { Content: var content } presenter when ReferenceEquals(content, child):
                presenter.Content = null;
                break;

            case ContentControl { Content: var content } control when ReferenceEquals(content, child):
                control.Content = null;
                break;

            case ItemsControl items:
                items.Items.Remove(child);
                break;

            // Any other parent is left as it is; a later Add into a new host can then still throw
            // "already has a parent".
            default:
                break;
        }
    }

    /// <summary>
    /// Moves <paramref name="child"/> into <paramref name="host"/>, detaching it from its
    /// current parent first.
    /// </summary>
    public static void MoveInto(Panel host, FrameworkElement child)
    {
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(child);

        // Must come first: adding a child that still has a parent throws.
        Detach(child);

        host.Children.Add(child);
    }

    /// <summary>Moves <paramref name="child"/> into <paramref name="host"/>'s content, detaching it first.</summary>
    public static void MoveInto(ContentControl host, FrameworkElement child)
    {
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(child);

        Detach(child);

        // Assigning Content replaces and detaches the host's previous content, which stays
        // unparented afterwards.
        host.Content = child;
    }
}
