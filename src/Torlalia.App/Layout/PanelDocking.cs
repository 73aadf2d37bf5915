using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Torlalia.App.Views;

namespace Torlalia.App.Layout;

/// <summary>
/// Gives every panel a frame with a title and a menu control, so it can be docked to either
/// side, floated into its own window, or closed out of the way.
/// </summary>
/// <remarks>
/// <para>
/// A frame is a <see cref="UserControl"/> that wraps the panel it carries rather than being the
/// panel itself, for the one reason that a control has a single parent: to look in one place and
/// stand in another the panel must keep its name in the window, so it can never simply be moved.
/// The frame does the standing in its place, and everything that finds the panel by name still
/// does.
/// </para>
/// <para>
/// The frame carries the panel's caption and the menu control, in a low-profile strip across its
/// top edge. The control is what moves a panel between its places — without it there would be no
/// way to dock a panel back.
/// </para>
/// </remarks>
public sealed class PanelFrame : UserControl
{
    private const string StripFill = "#F4F4F4";
    private const string StripRule = "#D0D0D0";

    /// <summary>
    /// Wraps <paramref name="panel"/> in a frame.
    /// </summary>
    /// <param name="id">The panel the frame carries.</param>
    /// <param name="panel">The panel itself, still named the way the shell and the tests find it.</param>
    public PanelFrame(PanelId id, FrameworkElement panel)
    {
        ArgumentNullException.ThrowIfNull(panel);

        Id = id;
        Panel = panel;

        // The caption sits in the strip's filling last child, so the menu button docked right
        // keeps its width however long the caption is.
        var title = PanelChrome.SectionHeader(PanelNames.Caption(id));
        title.Margin = new Thickness(0);
        title.VerticalAlignment = VerticalAlignment.Center;

        MenuButton = new Button
        {
            Content = "▾",
            FontSize = 11.5,
            Padding = new Thickness(6, 0, 6, 0),
            Margin = new Thickness(4, 0, 0, 0),
            MinWidth = 20,
            BorderThickness = new Thickness(0),
            Background = System.Windows.Media.Brushes.Transparent,
            ToolTip = "Move or hide the " + PanelNames.Of(id) + " panel"
        };
        // Separate automation names let the frame and its menu button be found independently.
        AutomationProperties.SetName(MenuButton, PanelNames.MenuButtonName(id));

        var strip = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(MenuButton, Dock.Right);
        strip.Children.Add(MenuButton);
        strip.Children.Add(title);

        var stripBorder = new Border
        {
            Background = PanelChrome.BrushFor(StripFill),
            BorderBrush = PanelChrome.BrushFor(StripRule),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(8, 3, 3, 3),
            Child = strip
        };

        var layout = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(stripBorder, Dock.Top);
        layout.Children.Add(stripBorder);
        // Added after the strip so it fills the rest of the frame's height.
        layout.Children.Add(panel);

        Content = layout;
        AutomationProperties.SetName(this, PanelNames.Of(id));
    }

    /// <summary>The panel this frame carries.</summary>
    public PanelId Id { get; }

    /// <summary>The panel itself, in whichever place the layout puts it.</summary>
    public FrameworkElement Panel { get; }

    /// <summary>The control that opens the placement menu.</summary>
    public Button MenuButton { get; }
}

/// <summary>
/// Puts every panel in one frame, and moves the frame from region to region as the layout changes.
/// </summary>
/// <remarks>
/// One frame per panel, created once at start-up and never discarded. Re-dock by moving a frame,
/// not by constructing a new one. A floating window <b>owns</b> its panel, so it is never left
/// behind in a region or opened twice.
/// </remarks>
public sealed class PanelDocking {
    private readonly Window _owner;
    private readonly PanelLayoutStore _store;
    private readonly DockRegions _regions;
    private readonly Dictionary<PanelId, PanelFrame> _frames = new();

    /// <summary>
    /// Every floating panel's window, so each floating panel owns exactly one window and a panel
    /// is never left floating when the layout says otherwise.
    /// </summary>
    private readonly Dictionary<PanelId, FloatingPanelWindow> _windows = new();

    private bool _ownerReady;

    /// <summary>True while the owning window is shutting down, so a user dismissal that is really the app closing does not move a panel.</summary>
    private bool _shuttingDown;

    /// <summary>Raised when Escape is pressed while a panel owns the keyboard.</summary>
    public event Action? EscapePressed;

    /// <summary>Builds the dock regions, wraps every panel in its frame, and restores the saved layout.</summary>
    /// <param name="owner">The shell window; floating panels are owned by it.</param>
    /// <param name="regions">The dock-region grid in the shell.</param>
    /// <param name="centre">The element the left and right regions flank.</param>
    /// <param name="panels">The panel for each <see cref="PanelId"/>, each still named the way the shell and its tests find it.</param>
    /// <param name="store">The persisted layout to restore and save.</param>
    public PanelDocking(
        Window owner,
        Grid regions,
        UIElement centre,
        IReadOnlyDictionary<PanelId, FrameworkElement> panels,
        PanelLayoutStore store)
    {
        ArgumentNullException.ThrowIfNull(panels);

        _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        _store = store ?? throw new ArgumentNullException(nameof(store));

        foreach (PanelId id in PanelLayout.Panels)
        {
            if (!panels.TryGetValue(id, out FrameworkElement? panel))
            {
                throw new ArgumentException(
                    "No control was supplied for the " + PanelNames.Of(id) + " panel.",
                    nameof(panels));
            }

            // The frame is made once here and reused on every move, so anything found by name
            // inside the panel keeps working.
            _frames[id] = new PanelFrame(id, panel);
        }

        _regions = new DockRegions(regions, centre, _frames);

        // Only the release is saved: an intermediate width is the divider being pulled, not a size
        // the user chose, and persisting each step would write the settings file hundreds of times
        // while dragging.
        _regions.WidthDragged += (side, width) => {
            _store.SetWidth(side, width); };
        _regions.StackRatioDragged += (side, ratio) => {
            _store.SetStackRatio(side, ratio); };

        Menu = new PanelPlacementMenu(this);

        foreach (PanelFrame frame in _frames.Values)
        {
            // One menu per panel, built once; the click only positions and opens it below its own
            // button.
            ContextMenu menu = Menu.ForButton(frame.Id);
            Button button = frame.MenuButton;

            button.Click += (_, _) =>
            {
                menu.PlacementTarget = button;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.IsOpen = true;
            };
        }

        owner.Loaded += (_, _) => {
            OwnerShown(); };
        owner.Closing += (_, _) => {
            BeginShutdown(); };

        // Runs before the owner is loaded, so floating panels stay out of any region until
        // OwnerShown opens their windows.
        Apply();
    }

    /// <summary>Where each panel currently is — the single thing the shell renders from.</summary>
    public PanelLayoutStore Store => _store;

    /// <summary>The placement menus, one per panel and one for the whole View.</summary>
    public PanelPlacementMenu Menu { get; }

    /// <summary>Which side a panel is currently shown on.</summary>
    /// <param name="panel">The panel to look up.</param>
    public PanelSide SideOf(PanelId panel) {
        return _store.Layout.SideOf(panel); }

    /// <summary>The frame around a panel, through which the rest of the shell sees it.</summary>
    /// <param name="panel">The panel whose frame is wanted.</param>
    /// <returns>The frame the panel currently lives in.</returns>
    public PanelFrame Frame(PanelId panel)
    {
        return _frames[panel];
    }

    /// <summary>The panel's floating window, or <see langword="null"/> if it is not floating right now.</summary>
    /// <param name="panel">The panel whose window is wanted.</param>
    public FloatingPanelWindow? FloatingWindow(PanelId panel) {
        return _windows.GetValueOrDefault(panel); }

    /// <summary>True while the two stacked panels have an order that <see cref="SwapStackedPair"/> will change.</summary>
    public bool CanSwapStackedPair => _store.Layout.CanSwapStackOrder(PanelSide.Left)
        || _store.Layout.CanSwapStackOrder(PanelSide.Right);

    /// <summary>
    /// Attaches the panel-visibility submenu under the app's <c>View</c> menu.
    /// </summary>
    /// <param name="panels">The host ItemsControl.</param>
    public void AttachViewMenu(ItemsControl panels)
    {
        Menu.FillViewMenu(panels);
    }

    /// <summary>Moves a panel to another side and refreshes the shell and both placement menus.</summary>
    public void Place(PanelId panel, PanelSide side)
    {
        // SetSide reports a change only when the side differs; Apply runs only then, and it also
        // syncs the menus.
        if (_store.SetSide(panel, side))
        {
            Apply();
            return;
        }

        // The side did not change because it was already Floating. Re-selecting Floating must not
        // be a silent no-op: the user means "bring that window forward".
        if (side == PanelSide.Floating && _windows.TryGetValue(panel, out FloatingPanelWindow? window))
        {
            window.Activate();
        }

        // Re-selecting a side a panel is already on still refreshes the menus, so a checked item
        // that was clicked shows as checked again.
        Menu.Sync();
    }

    /// <summary>Swaps whichever shown stacked pair has an order to change, and re-docks.</summary>
    public void SwapStackedPair()
    {
        // Left and right are independent orders, so the acting side is whichever pair has more
        // than one panel on it; when both do, the left one.
        PanelSide? side = _store.Layout.CanSwapStackOrder(PanelSide.Left) ? PanelSide.Left
            : _store.Layout.CanSwapStackOrder(PanelSide.Right) ? PanelSide.Right
            : null;

        // Nothing happens when neither side holds two panels.
        if (side is PanelSide stackedSide && _store.SwapStackOrder(stackedSide))
        {
            Apply();
        }
    }

    /// <summary>Restores the default layout the application shipped with, and saves it.</summary>
    public void ResetLayout()
    {
        // The store both resets and saves; Apply then closes or opens windows to match the default
        // sides.
        _store.Reset();
        Apply();
    }

    /// <summary>
    /// Marks the owner as shown, so floating panels can open their windows.
    /// </summary>
    /// <remarks>
    /// A floating window needs an owner that exists on screen, so floating panels are only opened
    /// once the owner has been shown; later calls do nothing.
    /// </remarks>
    public void OwnerShown()
    {
        if (_ownerReady)
        {
            return;
        }

        _ownerReady = true;
        Apply();
    }

    /// <summary>
    /// Reconciles the shell, the panel windows and the menus with the current layout.
    /// </summary>
    private void Apply()
    {
        PanelLayout layout = _store.Layout;

        // Close windows for panels that are no longer floating before adding the
        // current composition, so a panel never exists in two places at once.
        foreach ((PanelId id, FloatingPanelWindow window) in _windows.ToList())
        {
            if (!ShouldFloat(layout, id))
            {
                _windows.Remove(id);
                window.CloseForLayout();
            }
        }

        // Composing after the closes and before the opens means a frame is detached from its
        // region before a new floating window claims it.
        _regions.Compose(layout);

        foreach (PanelId id in PanelLayout.Panels)
        {
            // A panel already floating keeps its window; only panels newly floating get one, so a
            // floating panel is never opened twice.
            if (ShouldFloat(layout, id) && !_windows.ContainsKey(id))
            {
                _windows[id] = OpenFloating(id);
            }
        }

        // A panel that is neither docked nor in a window is taken out of its region.
        foreach (PanelId id in PanelLayout.Panels)
        {
            PanelSide side = layout.SideOf(id);
            // Covers Hidden, and also Floating before the owner is shown, when no window can be
            // opened yet; both leave the frame with no parent.
            if ((side is PanelSide.Left or PanelSide.Right) is false
                && !_windows.ContainsKey(id))
            {
                PanelReparenting.Detach(_frames[id]);
            }
        }

        Menu.Sync();
    }

    /// <summary>True when the panel is floating and every window it floats in can exist.</summary>
    private bool ShouldFloat(PanelLayout layout, PanelId panel) =>
        _ownerReady && layout.SideOf(panel) == PanelSide.Floating;

    /// <summary>Opens the panel's window at its persisted bounds, and records the bounds each time the user settles them.</summary>
    private FloatingPanelWindow OpenFloating(PanelId panel)
    {
        var window = new FloatingPanelWindow(
            _frames[panel],
            _store.Layout.FloatBoundsOf(panel))
        {
            Owner = _owner
        };

        window.BoundsSettled += bounds => {
            _store.SetFloatBounds(panel, bounds); };
        window.EscapePressed += () => {
            EscapePressed?.Invoke(); };

        // A user closing a floating window is an instruction, not a loss of the panel: the panel
        // can never be floating in no window at all, so the X puts the panel away.
        window.DismissedByUser += () =>
        {
            // The window is forgotten first, so the Apply that Place runs does not try to close a
            // window that is already closing.
            _windows.Remove(panel);
            // During shutdown the layout keeps the panel as Floating, so it reopens floating on
            // the next start instead of being saved as hidden.
            if (!_shuttingDown)
            {
                Place(panel, PanelSide.Hidden);
            }
        };

        window.Show();
        return window;
    }

    private void BeginShutdown()
    {
        _shuttingDown = true;
        // The flag is cleared at Input priority, after the pending closes have run; if the close
        // is cancelled, later dismissals move panels again.
        _owner.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Input,
            (Func<bool>)(() =>
                _shuttingDown = false));
    }
}
