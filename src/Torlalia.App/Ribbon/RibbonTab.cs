using System.Windows;
using System.Windows.Controls;

namespace Torlalia.App.Ribbon;

/// <summary>
/// One tab in the ribbon. Each owns a content strip of <see cref="RibbonGroup"/>s,
/// collapsed until the tab is shown.
/// </summary>
public sealed class RibbonTab {
    /// <summary>
    /// Content starts collapsed; the owner must make it visible when the tab is selected.
    /// </summary>
    internal RibbonTab(string header) {
        Header = header;
        Content = new StackPanel { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };
    }

    /// <summary>Tab header text.</summary>
    public string Header { get; }

    /// <summary>The tab's content strip — a horizontal row of groups.</summary>
    public StackPanel Content { get; }

    /// <summary>Append a command group and return it for further configuration.</summary>
    public RibbonGroup AddGroup(string label) {
        // Groups appear left to right in the order they are added.
        var group = new RibbonGroup(label);
        Content.Children.Add(group);
        return group;
    }
}
