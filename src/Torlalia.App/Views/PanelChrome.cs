using System.Windows;
using System.Windows.Controls;

namespace Torlalia.App.Views;

/// <summary>
/// Small shared widgets for the dockable panels — section headers, quiet
/// captions, read-only value boxes — so every panel reads as one tool rather
/// than as unrelated forms.
/// </summary>
public static class PanelChrome
{
    /// <summary>A font size that stays legible.</summary>
    public const double BodyFontSize = 11.5;

    /// <summary>
    /// Frozen brushes can't be changed, so one instance can be shared by every panel.
    /// </summary>
    private static readonly System.Windows.Media.Brush QuietBrush =
        Frozen(System.Windows.Media.Color.FromRgb(96, 100, 106));

    private static readonly System.Windows.Media.Brush RuleBrush =
        Frozen(System.Windows.Media.Color.FromRgb(208, 208, 208));

    /// <summary>A section label over its controls.</summary>
    public static TextBlock SectionHeader(string text) => new()
    {
        Text = text.ToUpperInvariant(),
        FontWeight = FontWeights.SemiBold,
        FontSize = 11,
        Margin = new Thickness(0, 10, 0, 5),
    };

    /// <summary>
    /// The plain label placed above an input.
    /// </summary>
    public static TextBlock FieldLabel(string text) => new()
    {
        Text = text,
        FontSize = BodyFontSize,
        Margin = new Thickness(0, 0, 0, 2),
    };

    /// <summary>
    /// Wrapping, grey secondary text for hints under a field.
    /// </summary>
    public static TextBlock Note(string text) => new()
    {
        Text = text,
        FontSize = BodyFontSize,
        Foreground = QuietBrush,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 0, 0, 6),
    };

    /// <summary>A read-only value box in the panels' house style.</summary>
    public static TextBox ReadOnlyBox(string value) => new()
    {
        Text = value,
        IsReadOnly = true,
        IsReadOnlyCaretVisible = false,
        Background = ReadOnlyFill,
        Foreground = ReadOnlyInk,
        Padding = new Thickness(2, 1, 2, 1),
        Margin = new Thickness(0, 0, 0, 6),
        FontSize = BodyFontSize,
    };

    /// <summary>
    /// A one-pixel horizontal line between groups, in the same grey as the tab strip's top border.
    /// </summary>
    public static Border Rule() => new()
    {
        BorderBrush = RuleBrush,
        BorderThickness = new Thickness(0, 1, 0, 0),
        Margin = new Thickness(0, 6, 0, 6),
    };

    /// <summary>A small filled square showing a colour, for the legend rows.</summary>
    public static Border Swatch(string? colourHex) => new()
    {
        Width = 12,
        Height = 12,
        BorderBrush = System.Windows.Media.Brushes.Black,
        BorderThickness = new Thickness(0.7),
        Background = BrushFor(colourHex),
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(0, 0, 6, 0),
    };

    /// <summary>
    /// The brush for a hex colour, or <see cref="System.Windows.Media.Brushes.Transparent"/>
    /// for null/"" (the no-fill sentinel).
    /// </summary>
    public static System.Windows.Media.Brush BrushFor(string? colourHex)
    {
        // Whitespace-only input is treated like null or "": no fill.
        if (!string.IsNullOrWhiteSpace(colourHex))
        {
            try
            {
                // Accepts any string WPF's ColorConverter can read. If the result isn't a Color,
                // the input also falls through to Transparent.
                if (System.Windows.Media.ColorConverter.ConvertFromString(colourHex)
                    is System.Windows.Media.Color colour)
                {
                    return Frozen(colour);
                }
            }
            catch (FormatException)
            {
            }
        }

        return System.Windows.Media.Brushes.Transparent;
    }

    private static System.Windows.Media.Brush Frozen(System.Windows.Media.Color colour)
    {
        System.Windows.Media.SolidColorBrush brush = new(colour);
        // Freezing makes the brush read-only, so it can be shared and used from any thread.
        brush.Freeze();
        return brush;
    }

    // The greys that mean "not editable".
    private static readonly System.Windows.Media.Brush ReadOnlyFill = Frozen(System.Windows.Media.Color.FromRgb(242, 242, 242));
    /// <summary>
    /// These fields are only read when ReadOnlyBox is called, not during type initialization, so
    /// their place at the end of the class doesn't matter.
    /// </summary>
    private static readonly System.Windows.Media.Brush ReadOnlyInk = Frozen(System.Windows.Media.Color.FromRgb(80, 84, 90));
}
