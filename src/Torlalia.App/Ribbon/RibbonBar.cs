using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Torlalia.App.Ribbon;

/// <summary>The ribbon shell: quick access strip, round file pill, a rounded
/// header per module, and one shared face that shows the selected module's
/// tabs. Clicking the selected header rolls the ribbon away to give the
/// canvas back the full height; clicking a header rolls it back down.</summary>
public sealed class RibbonBar : DockPanel
{
    private readonly StackPanel _quick = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
    private readonly StackPanel _headers = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
    private readonly Grid _face = new();
    private readonly Border _faceHost;
    private readonly List<(RibbonTab Tab, ToggleButton Header)> _tabs = new();
    private RibbonTab? _selected;

    public RibbonBar()
    {
        // The top strip holds quick access on the left and the header row in
        // the remaining width; the face sits below it.
        var strip = new DockPanel { Background = StripFill, LastChildFill = true };
        _quick.Margin = new Thickness(6, 0, 4, 0);
        DockPanel.SetDock(_quick, Dock.Left);
        strip.Children.Add(_quick);
        _headers.Margin = new Thickness(2, 2, 8, 0);
        // DockPanel docks children in insertion order, so the header row must be added after the
        // quick strip; as the last child it takes the remaining width, leaving any trailing space
        // inside the header row.
        strip.Children.Add(_headers);   // remaining width, so trailing space is ours
        _faceHost = new Border { Background = FaceFill, BorderBrush = FaceEdge, BorderThickness = new Thickness(0, 0, 0, 1), Child = _face };
        // The strip is docked top and the face host is added last, so the face fills whatever
        // height remains below the strip.
        DockPanel.SetDock(strip, Dock.Top);
        Children.Add(strip);
        Children.Add(_faceHost);
    }

    /// <summary>True while the ribbon is rolled away (header strip only).</summary>
    public bool Rolled { get; private set; }


    /// <summary>A quick access command button, filling left to right in the
    /// order it is added.</summary>
    public void AddQuick(Button button)
    {
        _quick.Children.Add(button);
    }

    /// <summary>The round File pill that opens the backstage menu: the first
    /// element of the header row.</summary>
    public void SetFilePill(Button pill)
    {
        ArgumentNullException.ThrowIfNull(pill);
        pill.Margin = new Thickness(0, 0, 6, 2);
        pill.VerticalAlignment = VerticalAlignment.Center;
        // Inserted at index zero so the pill leads the header row even when tabs were added first;
        // calling this twice leaves both pills in the row.
        _headers.Children.Insert(0, pill);
    }

    /// <summary>Adds a module tab: a rounded header and its face surface.</summary>
    public RibbonTab AddTab(string header)
    {
        var tab = new RibbonTab(header);
        var head = new ToggleButton
        {
            Content = new TextBlock { Text = header, FontSize = 12.5, Margin = new Thickness(13, 4, 13, 5) },
            Foreground = TabInk,
            Focusable = true,
            Background = Brushes.Transparent
        };
        head.Template = HeaderTemplate();
        head.Click += (_, _) => OnHeaderClick(tab);
        AutomationProperties.SetName(head, $"{header} tab");
        _headers.Children.Add(head);
        // Every tab's content lives in the one shared grid; only visibility decides which is
        // shown, so all faces stay in the visual tree.
        _face.Children.Add(tab.Content);
        _tabs.Add((tab, head));
        // The first tab added becomes selected, so the face is never empty once any tab exists.
        if (_selected is null) Select(tab);
        return tab;
    }

    /// <summary>Selects a tab and shows its surface (whether rolled or not).</summary>
    public void Select(RibbonTab tab)
    {
        ArgumentNullException.ThrowIfNull(tab);
        _selected = tab;
        foreach (var (t, head) in _tabs)
        {
            // Reference equality, so two tabs with the same header text are still told apart.
            bool on = ReferenceEquals(t, tab);
            // Setting IsChecked here also overrides the toggle the header applied to itself on
            // click, so clicking the selected header never leaves it unchecked.
            head.IsChecked = on;
            t.Content.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void OnHeaderClick(RibbonTab tab)
    {
        // A second click on the already selected header rolls the face away; selection is
        // reapplied so the header stays checked.
        if (!Rolled && ReferenceEquals(tab, _selected))
        {
            Rolled = true;
            _faceHost.Visibility = Visibility.Collapsed;
            Select(tab);
            return;
        }
        // Any header click while rolled, including the selected one, unrolls before selecting.
        if (Rolled)
        {
            Rolled = false;
            _faceHost.Visibility = Visibility.Visible;
        }
        Select(tab);
    }

    private static readonly Brush StripFill = Frozen("#F3F5F7");
    private static readonly Brush FaceFill = Frozen("#FDFDFE");
    private static readonly Brush FaceEdge = Frozen("#D8DFE6");
    private static readonly Brush TabInk = Frozen("#3C4956");
    private static readonly Brush TabHover = Frozen("#E7EDF2");

    /// <summary>
    /// A new template per header; the trigger setters target the border by the name "bd", which
    /// must match the factory name.
    /// </summary>
    private static ControlTemplate HeaderTemplate()
    {
        var border = new FrameworkElementFactory(typeof(Border), "bd");
        border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4, 4, 0, 0));
        // The active tab gets a blue rule along its top edge: a clear "on this
        // one" cue above the tab body.
        border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 2, 0, 0));
        border.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        border.AppendChild(content);
        var template = new ControlTemplate(typeof(ToggleButton)) { VisualTree = border };

        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, TabHover, "bd"));
        template.Triggers.Add(hover);
        var active = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
        active.Setters.Add(new Setter(Border.BackgroundProperty, FaceFill, "bd"));
        active.Setters.Add(new Setter(Border.BorderBrushProperty, RibbonButton.Accent, "bd"));
        // Foreground and weight are set on the templated ToggleButton itself, and the TextBlock
        // inherits them because it sets no foreground of its own.
        active.Setters.Add(new Setter(Control.ForegroundProperty, RibbonButton.Accent));
        active.Setters.Add(new Setter(Control.FontWeightProperty, System.Windows.FontWeights.SemiBold));
        template.Triggers.Add(active);
        return template;
    }

    /// <summary>
    /// Frozen brushes are read-only and can be shared across elements and threads without copies.
    /// </summary>
    private static SolidColorBrush Frozen(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)!);
        brush.Freeze();
        return brush;
    }
}
