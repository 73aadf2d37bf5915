using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Torlalia.Engine.Terminals;

namespace Torlalia.App.Views.Terminals;

/// <summary>
/// The renumber preview: every row of the plan, old number beside new, with the changed ones
/// marked, and how many change. Nothing is renumbered here — <see cref="Applied"/> tells the strips
/// window the designer accepted the plan.
/// </summary>
public sealed class RenumberPreviewDialog : Window
{
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(96, 100, 106));

    public RenumberPreviewDialog(string stripTag, RenumberStripPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        Title = "Renumber " + stripTag;
        Width = 360;
        Height = 460;
        MinHeight = 240;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var rows = new StackPanel { Margin = new Thickness(12, 0, 12, 0) };
        foreach (var row in plan.Preview)
        {
            rows.Children.Add(new TextBlock
            {
                Text = row.Changed ? $"{row.OldNumber}  →  {row.NewNumber}" : $"{row.NewNumber}  (unchanged)",
                FontWeight = row.Changed ? FontWeights.SemiBold : FontWeights.Normal,
                Foreground = row.Changed ? Brushes.Black : QuietBrush,
                FontSize = PanelChrome.BodyFontSize,
                Margin = new Thickness(0, 0, 0, 2),
            });
        }

        // The tiers of a multi-level block share one number, so the last row, not the row count,
        // gives the range's end.
        var last = plan.Preview[^1].NewNumber;
        var heading = new TextBlock
        {
            Text = $"{stripTag} renumbered {plan.StartAt}..{last} in rail order — {plan.ChangedCount} of {plan.Preview.Count} terminal(s) change.",
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(12, 12, 12, 8),
        };

        // Apply is the default, so Enter accepts; Escape cancels through IsCancel and leaves Applied false.
        var apply = new Button { Content = " Apply ", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        apply.Click += (_, _) =>
        {
            Applied = true;
            Close();
        };
        var cancel = new Button { Content = " Cancel ", IsCancel = true, MinWidth = 80 };
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(12, 10, 12, 12),
        };
        buttons.Children.Add(apply);
        buttons.Children.Add(cancel);

        var dock = new DockPanel();
        DockPanel.SetDock(heading, Dock.Top);
        DockPanel.SetDock(buttons, Dock.Bottom);
        dock.Children.Add(heading);
        dock.Children.Add(buttons);
        dock.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = rows });
        Content = dock;
    }

    /// <summary>True once the designer pressed Apply; set before the window closes.</summary>
    public bool Applied { get; private set; }

    private static Brush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }
}
