/*
 * Builds the ribbon's command buttons in several shapes: large icon-over-label, large toggle,
 * compact row, bare quick-access icon, large dropdown and the accent File pill. Each public
 * factory builds its content, then passes the button through Skin, which sets the content,
 * tooltip, automation name, transparent fill and border, a shared template, and a Click handler
 * that runs the given action. TemplateFor caches one ControlTemplate per button type and accent
 * flag, so all buttons of the same kind share one template. The dropdown and File pill hand Skin
 * an empty action and instead open their ContextMenu under the button on click.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Torlalia.App.Ribbon;

/// <summary>Factory for the ribbon's command buttons in the two classic
/// shapes: the large icon-over-label button and compact side-by-side rows.
/// Every button shares one hover/pressed template, so the surface feels like
/// a single object rather than a set of separately styled clicks.</summary>
public static class RibbonButton
{
    public static readonly Brush Hover = Frozen("#EAF0F5");
    public static readonly Brush Pressed = Frozen("#DDE7EF");
    public static readonly Brush Checked = Frozen("#E3ECF4");
    public static readonly Brush CheckedEdge = Frozen("#B9CFE2");
    /// <summary>
    /// Taken from the icon set so button labels and icons are drawn with the same brush object.
    /// </summary>
    public static readonly Brush Ink = RibbonIcons.Ink;
    public static readonly Brush QuietInk = Frozen("#5C6C7D");
    public static readonly Brush Accent = Frozen("#2F5E8D");
    /// <summary>
    /// These two are used only by the accent template, in place of Hover and Pressed.
    /// </summary>
    private static readonly Brush AccentHover = Frozen("#3D6FA0");
    private static readonly Brush AccentPressed = Frozen("#274E75");

    /// <summary>The large classic button: icon above, label below.</summary>
    public static Button Big(string icon, string text, Action click, string? tooltip = null)
        => Skin(new Button(), BigContent(icon, text), click, tooltip ?? text);

    /// <summary>A toggle wearing the big classic shape (gridlines, zoom-extents).</summary>
    public static ToggleButton BigToggle(string icon, string text, Action click, string? tooltip = null)
        => Skin(new ToggleButton(), BigContent(icon, text), click, tooltip ?? text);

    /// <summary>The compact classic button: small icon left of its label.</summary>
    public static Button Small(string icon, string text, Action click, string? tooltip = null)
    {
        var content = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 2, 8, 2) };
        content.Children.Add(RibbonIcons.Make(icon, 15));
        content.Children.Add(new TextBlock { Text = text, FontSize = 11.5, Foreground = Ink, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
        var button = Skin(new Button(), content, click, tooltip ?? text);
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        return button;
    }

    /// <summary>A quick-access command: bare icon, compact, never shrinking.</summary>
    public static Button Quick(string icon, string tooltip, Action click)
    {
        // Fixed 28 by 24 size so quick-access icons stay uniform whatever the strip's width.
        var button = Skin(new Button(), RibbonIcons.Make(icon, 15), click, tooltip);
        button.Width = 28;
        button.Height = 24;
        return button;
    }

    /// <summary>The large button that opens a dropdown: the menu drops under
    /// the button. The caret reads as "more below".</summary>
    public static Button BigDropdown(string icon, string text, ContextMenu menu, string? tooltip = null)
    {
        ArgumentNullException.ThrowIfNull(menu);
        // The empty action keeps Skin's Click wiring harmless; the menu is opened by the handler
        // added below.
        var button = Skin(new Button(), BigContent(icon, text, caret: true), () => { }, tooltip ?? text);
        // Placement relative to the button makes the menu open directly beneath it rather than at
        // the mouse.
        menu.Placement = PlacementMode.Bottom;
        menu.PlacementTarget = button;
        button.Click += (_, _) => menu.IsOpen = true;
        return button;
    }

    /// <summary>The File pill: always carrying the accent fill (it reads as a
    /// command pill, not a tab), opening the backstage menu.</summary>
    public static Button FilePill(ContextMenu menu)
    {
        ArgumentNullException.ThrowIfNull(menu);
        var label = new TextBlock { Text = "File", FontSize = 12.5, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = Brushes.White, Margin = new Thickness(16, 4, 16, 5) };
        // The accent flag selects the accent template, whose hover and pressed fills are the
        // darker accent shades instead of the pale ones.
        var button = Skin(new Button(), label, () => { }, "New, open, save, export and exit", accent: true);
        // Set after Skin, because Skin resets Background to transparent; the template binds its
        // border fill to Background, so this is what paints the pill.
        button.Background = Accent;
        menu.Placement = PlacementMode.Bottom;
        menu.PlacementTarget = button;
        button.Click += (_, _) => menu.IsOpen = true;
        return button;
    }


    /// <summary>
    /// The fixed width of 60 plus wrapping keeps big buttons the same width, so a long label breaks
    /// onto a second line. With caret set, "Insert" becomes "Insert ▾".
    /// </summary>
    private static StackPanel BigContent(string icon, string text, bool caret = false)
    {
        var panel = new StackPanel { Width = 60, Margin = new Thickness(0, 7, 0, 4) };
        panel.Children.Add(RibbonIcons.Make(icon, 22));
        var label = new TextBlock
        {
            Text = caret ? text + " \u25BE" : text,
            FontSize = 11.5,
            Foreground = Ink,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 4, 0, 0)
        };
        panel.Children.Add(label);
        return panel;
    }

    /// <summary>
    /// Keyed by type name and accent flag, for example "Button:False", "ToggleButton:False" or
    /// "Button:True"; entries are created on first request and reused afterwards.
    /// </summary>
    private static readonly Dictionary<string, ControlTemplate> Templates = new();

    private static T Skin<T>(T button, UIElement content, Action click, string tooltip, bool accent = false) where T : ButtonBase
    {
        button.Content = content;
        button.ToolTip = tooltip;
        button.Focusable = true;
        button.Background = Brushes.Transparent;
        button.BorderBrush = Brushes.Transparent;
        button.BorderThickness = new Thickness(1);
        button.Template = TemplateFor(typeof(T), accent);
        // The action is wrapped so callers pass a plain Action rather than an event handler.
        button.Click += (_, _) => click();
        AutomationProperties.SetName(button, tooltip);
        return button;
    }

    private static ControlTemplate TemplateFor(System.Type type, bool accent)
    {
        string key = $"{type.Name}:{accent}";
        if (Templates.TryGetValue(key, out var cached)) return cached;
        var border = new FrameworkElementFactory(typeof(Border), "bd");
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
        // Binding to the button's own Background lets callers set the resting fill; hover and
        // pressed triggers then override the named border's fill.
        border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        border.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
        border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(content);
        var template = new ControlTemplate(type) { VisualTree = border };

        template.Triggers.Add(Trigger(UIElement.IsMouseOverProperty, Border.BackgroundProperty, accent ? AccentHover : Hover));
        template.Triggers.Add(Trigger(ButtonBase.IsPressedProperty, Border.BackgroundProperty, accent ? AccentPressed : Pressed));
        // Only toggle types get the checked look. This trigger is added after hover and pressed,
        // so while checked its fill takes precedence over theirs.
        if (typeof(ToggleButton).IsAssignableFrom(type))
        {
            var on = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
            on.Setters.Add(new Setter(Border.BackgroundProperty, Checked, "bd"));
            on.Setters.Add(new Setter(Border.BorderBrushProperty, CheckedEdge, "bd"));
            template.Triggers.Add(on);
        }
        var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        // Dimming the border also dims the content inside it, so the icon and label fade together.
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.4, "bd"));
        template.Triggers.Add(disabled);
        Templates[key] = template;
        return template;
    }

    /// <summary>
    /// Builds a trigger that fires when the given property is true and sets one property on the
    /// border named "bd".
    /// </summary>
    private static Trigger Trigger(DependencyProperty when, DependencyProperty set, object value)
    {
        var trigger = new Trigger { Property = when, Value = true };
        trigger.Setters.Add(new Setter(set, value, "bd"));
        return trigger;
    }

    /// <summary>
    /// Parses a hex colour string and freezes the brush, making it unmodifiable so one static
    /// instance can be shared by every button.
    /// </summary>
    private static SolidColorBrush Frozen(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)!);
        brush.Freeze();
        return brush;
    }
}
