using System.Windows;
using System.Windows.Controls;

namespace Torlalia.App.Layout;

/// <summary>
/// The one place a panel can always be brought back.
/// </summary>
/// <remarks>
/// <para>
/// The View menu's Palette / Properties items — which this object fills in, rather than
/// <c>MainWindow</c> building its own — each carry a submenu of the four placements, and
/// the panel's own hamburger button carries the same sides as a short popup.
/// </para>
/// <para>
/// Each menu item keeps a reference to the side it stands for, and <see cref="Sync"/> rewrites
/// the check marks from the arrangement — these are standard (checkable) items, so the
/// checkmark reads as a radio selection against the other three sides.
/// </para>
/// </remarks>
public sealed class PanelPlacementMenu
{
    /// <summary>
    /// The order of this array is the order of the items in both the View submenu and the button
    /// popup.
    /// </summary>
    private static readonly PanelSide[] Placements =
    [
        PanelSide.Left,
        PanelSide.Right,
        PanelSide.Floating,
        PanelSide.Hidden,
    ];

    private readonly PanelDocking _docking;
    /// <summary>
    /// Holds every side item from every menu built, so one Sync updates the View menu and all
    /// cached button popups together.
    /// </summary>
    private readonly List<(MenuItem Item, PanelId Panel, PanelSide Side)> _sideItems = [];
    private readonly List<MenuItem> _swapItems = [];
    private readonly Dictionary<PanelId, ContextMenu> _buttonMenus = [];

    internal PanelPlacementMenu(PanelDocking docking)
    {
        _docking = docking;
    }

    /// <summary>
    /// Fills the View menu: a Palette submenu, a Properties submenu, a separator, and the
    /// swap-stack and reset commands.
    /// </summary>
    public void FillViewMenu(ItemsControl panels)
    {
        ArgumentNullException.ThrowIfNull(panels);

        // Clearing the items does not empty _sideItems or _swapItems, so calling this again leaves
        // the earlier items in those lists, still synced and still returned by ItemsFor.
        panels.Items.Clear();

        foreach (var panel in PanelLayout.Panels)
        {
            var item = new MenuItem
            {
                Header = ViewMenuHeader(panel),
            };

            foreach (var side in Placements)
            {
                item.Items.Add(SideItem(panel, side));
            }

            panels.Items.Add(item);
        }

        panels.Items.Add(new Separator());
        panels.Items.Add(SwapItem());
        panels.Items.Add(ResetItem());

        // Brings the check marks of the new items in line with the current arrangement right away,
        // before any click.
        Sync();
    }

    /// <summary>
    /// The same placements, for the panel's own hamburger button.  Built once per panel and
    /// cached, so opening the popup is showing a tree and not growing one on every open.
    /// </summary>
    public ContextMenu ForButton(PanelId panel)
    {
        if (_buttonMenus.TryGetValue(panel, out var existing))
        {
            return existing;
        }

        var menu = new ContextMenu();

        foreach (var side in Placements)
        {
            menu.Items.Add(SideItem(panel, side));
        }

        menu.Items.Add(new Separator());
        menu.Items.Add(SwapItem());
        menu.Items.Add(ResetItem());

        _buttonMenus[panel] = menu;

        // A newly built popup must show the current side checked when it is first opened.
        Sync();

        return menu;
    }

    /// <summary>
    /// Rewrites every check mark and the swap item's enabled state from the arrangement.
    /// </summary>
    public void Sync()
    {
        foreach (var (item, panel, side) in _sideItems)
        {
            item.IsChecked = _docking.SideOf(panel) == side;
        }

        foreach (var item in _swapItems)
        {
            item.IsEnabled = _docking.CanSwapStackedPair;
        }
    }

    /// <summary>The items that place one panel on one side, in every menu, for the tests.</summary>
    public IReadOnlyList<MenuItem> ItemsFor(PanelId panel, PanelSide side)
    {
        List<MenuItem> found = [];

        found.AddRange(from entry in _sideItems where entry.Panel == panel && entry.Side == side select entry.Item);

        return [.. found];
    }

    /// <summary>All the swap items we know of, for the tests.</summary>
    public IReadOnlyList<MenuItem> SwapItems => _swapItems;

    private MenuItem SideItem(PanelId panel, PanelSide side)
    {
        var item = new MenuItem
        {
            Header = PlacementHeader(side),
            IsCheckable = true,
        };

        // Only places the panel; the check marks change when Sync is called, which this handler
        // does not do.
        item.Click += (_, _) => _docking.Place(panel, side);

        _sideItems.Add((item, panel, side));

        return item;
    }

    private MenuItem SwapItem()
    {
        var item = new MenuItem { Header = "_Swap Stacked Order" };

        item.Click += (_, _) => _docking.SwapStackedPair();

        _swapItems.Add(item);

        return item;
    }

    private MenuItem ResetItem()
    {
        var item = new MenuItem { Header = "Reset _Layout" };

        item.Click += (_, _) => _docking.ResetLayout();

        return item;
    }

    private static string ViewMenuHeader(PanelId panel) => panel switch
    {
        PanelId.Palette => "_Palette",
        _ => "P_roperties",
    };

    private static string PlacementHeader(PanelSide side) => side switch
    {
        PanelSide.Left => "Dock _Left",
        PanelSide.Right => "Dock _Right",
        PanelSide.Floating => "_Float",
        _ => "_Hide",
    };
}
