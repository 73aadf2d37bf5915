using System.Windows;
using System.Windows.Controls;

namespace Torlalia.App.Views.Help;

/// <summary>
/// A short guide to the tools and keys of the main window. Non-modal, so it can stay open beside
/// the drawing while you work.
/// </summary>
public sealed class HowToWindow : Window
{
    private static readonly (string Heading, string[] Lines)[] Sections =
    [
        ("Drawing", [
            "Pointer — click to select, drag to move; drag empty space to marquee. Shift extends the selection. Esc from anywhere returns to it.",
            "Wire — click to start, click again for each corner; it ends on a pin, a junction or a connector, or where you double-click. Double-clicking a pin, a junction, a connector or a wire with the pointer starts a wire too.",
            "Text — click to place a free text note; edit its content in the Properties panel.",
            "Page Link — place a page connector; two with the same link id carry a net between sheets.",
            "Location — click one corner of a named location boundary (BASE PANEL, RM1, …), then the opposite corner.",
            "Symbols — pick one in the palette or the ribbon gallery, then click to place it; R rotates, M mirrors.",
        ]),
        ("Keys", [
            "Ctrl+N new project · Ctrl+O open · Ctrl+S save",
            "Ctrl+Z undo · Ctrl+Y redo · Ctrl+C copy · Ctrl+V paste · Del delete the selection",
            "Ctrl+E search the symbol palette",
            "Ctrl+0 zoom to fit · Ctrl+1 zoom 100%",
            "F12 update cross-references",
            "Esc return to the pointer",
        ]),
        ("Project", [
            "Project tab: device schedule, check project, terminal strips, plugs, PLC configurator, wire numbers, cross-reference format, symbol editor and revisions.",
            "File menu: page setup, PDF export (with or without schedules) and CSV reports.",
            "View ▸ Panels: dock the Symbols and Properties panels left or right, float or hide them.",
        ]),
    ];

    public HowToWindow()
    {
        Title = "How To — CrossWyers";
        Width = 520;
        Height = 560;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var panel = new StackPanel { Margin = new Thickness(14, 10, 14, 14) };
        foreach (var (heading, lines) in Sections)
        {
            panel.Children.Add(PanelChrome.SectionHeader(heading));
            foreach (var line in lines)
                panel.Children.Add(new TextBlock { Text = line, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
        }
        Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }
}
