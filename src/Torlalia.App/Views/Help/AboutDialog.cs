using System.Windows;
using System.Windows.Controls;

namespace Torlalia.App.Views.Help;

/// <summary>The product and the version of the running copy.</summary>
public sealed class AboutDialog : Window
{
    public AboutDialog()
    {
        Title = "About CrossWyers";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        MinWidth = 300;

        var close = new Button { Content = " OK ", IsDefault = true, IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
        close.Click += (_, _) => Close();

        var panel = new StackPanel { Margin = new Thickness(14) };
        panel.Children.Add(new TextBlock { Text = "CrossWyers", FontSize = 18, FontWeight = FontWeights.SemiBold });
        panel.Children.Add(new TextBlock { Text = "Electrical schematic editor", Margin = new Thickness(0, 2, 0, 8) });
        panel.Children.Add(new TextBlock { Text = "Version " + AppVersionInfo.Current });
        panel.Children.Add(close);
        Content = panel;
    }
}
