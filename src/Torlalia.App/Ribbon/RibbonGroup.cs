using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torlalia.App.Ribbon;

/// <summary>A ribbon group: commands in a Word-style row with a thin vertical
/// rule after it and the group name centered beneath.</summary>
public sealed class RibbonGroup : Border
{
    private static readonly Brush Rule = Frozen("#E7ECF0");
    private static readonly Brush LabelInk = Frozen("#8A97A5");

    private readonly StackPanel _row;

    public RibbonGroup(string label)
    {
        // Stretch lets small columns centre vertically against the height of the large buttons in
        // the same row.
        _row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Stretch };
        BorderBrush = Rule;
        // Only a right edge, so adjacent groups are separated by a single rule with no double
        // line.
        BorderThickness = new Thickness(0, 0, 1, 0);
        Padding = new Thickness(6, 2, 6, 1);
        var stack = new DockPanel();
        var caption = new TextBlock { Text = label, FontSize = 10, Foreground = LabelInk, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 2, 0, 2) };
        // The caption is docked bottom before the row is added, so the row, as the last child,
        // fills the height above the label.
        DockPanel.SetDock(caption, Dock.Bottom);
        stack.Children.Add(caption);
        stack.Children.Add(_row);
        Child = stack;
    }

    /// <summary>Adds an element to the group's command row.</summary>
    public void Add(UIElement element)
    {
        _row.Children.Add(element);
    }

    /// <summary>A stack of small buttons: for a column of compact commands
    /// that sits among large ones.</summary>
    public IReadOnlyList<Button> AddSmallColumn(params (string Icon, string Text, Action Click, string? Tooltip)[] items)
    {
        // Buttons stack top to bottom in argument order; an empty argument list still adds an
        // empty column to the row.
        var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var buttons = new List<Button>();
        foreach (var (icon, text, click, tooltip) in items)
        {
            var button = RibbonButton.Small(icon, text, click, tooltip);
            stack.Children.Add(button);
            buttons.Add(button);
        }
        _row.Children.Add(stack);
        return buttons;
    }

    private static SolidColorBrush Frozen(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)!);
        brush.Freeze();
        return brush;
    }
}
