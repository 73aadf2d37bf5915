/*
 * Lets the user edit the project's address-pattern catalogue as a table whose rows can be added,
 * removed and typed into. Show replaces every row with the given patterns and AddRow appends a
 * blank one. Typing in any field, adding a row or removing one raises Changed. Read then checks
 * the rows in order and returns either all of them or the first problem it finds. The _patterns
 * list and the _rows panel are kept in the same order by Add and by each row's Remove handler, and
 * the header and every row are laid out on the same Columns grid so their columns line up.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Torlalia.Core.Documents;

namespace Torlalia.App.Views.Plc;

/// <summary>
/// The address-pattern catalogue editor — one row per pattern the plant has, key / name / pattern /
/// how far the running number advances per channel (<see cref="PlcAddressPattern.NumberStep"/>).
/// </summary>
/// <remarks>
/// <para><see cref="PlcAddressPattern.NumberStep"/> is 1 for every discrete pattern and 2 for a
/// 16-bit analogue word — <c>%IW64, %IW66, %IW68</c> are three channels a word apart.</para>
/// </remarks>
public sealed class PlcPatternTable : UserControl
{
    /// <summary>
    /// Holds each row's Border, in the same order as _patterns.
    /// </summary>
    private readonly StackPanel _rows = new StackPanel();

    /// <summary>
    /// Read reports a row as "Row i + 1" using its position in this list, so the numbers match what
    /// the user sees on screen.
    /// </summary>
    private readonly List<PatternRow> _patterns = [];

    // Kept in the tree — toggled by Visibility, never reparented.
    private readonly TextBlock _empty = new()
    {
        Foreground = QuietBrush,
        FontSize = PanelChrome.BodyFontSize,
        Margin = new Thickness(4, 8, 4, 6),
        TextWrapping = TextWrapping.Wrap,
        Text = "This project defines no address patterns — Add row, then Apply, and the "
               + "module editor can offer the kind.",
    };

    public PlcPatternTable()
    {
        var scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _rows,
        };
        var stack = new DockPanel();
        var header = Header();
        DockPanel.SetDock(header, Dock.Top);
        DockPanel.SetDock(_empty, Dock.Top);
        stack.Children.Add(header);
        stack.Children.Add(_empty);
        // The header and the empty-state message are docked to the top, and the scroll viewer,
        // added last, fills the space that is left.
        stack.Children.Add(scroll);
        Content = stack;
    }

    public event System.Action? Changed;

    /// <summary>
    /// Rebuilds the table from scratch and throws on a null list. It shows the empty message for an
    /// empty list and does not itself invoke Changed.
    /// </summary>
    public void Show(IReadOnlyList<PlcAddressPattern> patterns)
    {
        ArgumentNullException.ThrowIfNull(patterns);

        _patterns.Clear();
        _rows.Children.Clear();
        foreach (var pattern in patterns)
            Add(pattern.Key, pattern.Name, pattern.Pattern, pattern.NumberStep);
        _empty.Visibility = _patterns.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    public void AddRow()
    {
        // The key starts blank, so Read refuses the table until the user fills it in. Focus goes
        // to the key box for that reason.
        var row = Add(key: "", name: "", pattern: "", step: DefaultStep);
        _empty.Visibility = Visibility.Collapsed;
        Changed?.Invoke();
        row.Key.Focus();
    }

    /// <summary>
    /// The table as-is — every well-formed row, or, in <see cref="PlcPatternTableRead.Problem"/>,
    /// the first row that would not persist or would not be usable.
    /// </summary>
    public PlcPatternTableRead Read()
    {
        var rows = new List<PlcAddressPattern>(_patterns.Count);
        // Keys are trimmed before this comparison, which ignores case, so " AI" and "ai" count as
        // duplicates. The duplicate error names only the second one.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The checks run in order for each row: blank key, duplicate key, step that does not
        // parse, step below 1. The first failure ends the read. Name and pattern are not checked
        // and may be empty.
        for (var i = 0; i < _patterns.Count; i++)
        {
            var row = _patterns[i];
            var key = row.Key.Text.Trim();
            if (key.Length == 0)
            {
                return Refused($"Row {i + 1} has no key — a key is what a channel stores to say "
                               + "which pattern it follows.");
            }
            if (!seen.Add(key))
            {
                return Refused($"Two rows both use the key \"{key}\"; keys are matched "
                               + "case-insensitively, so the second would never be found.");
            }

            var stepText = row.Step.Text.Trim();
            // Uses the invariant culture to match how Step is filled in. NumberStyles.Integer
            // accepts a leading sign, so "-2" parses and is then refused by the step < 1 check.
            // "1.5" and a value too large for an int fail here and are reported as not a whole
            // number.
            if (!int.TryParse(stepText, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out var step))
            {
                return Refused($"Row {i + 1} ({key}): step is "
                               + $"{(stepText.Length == 0 ? "blank" : "\"" + stepText + "\"")}, "
                               + "not a whole number.");
            }
            if (step < 1)
            {
                return Refused($"Row {i + 1} ({key}): step is {step} — a channel has to advance the "
                               + "number by at least 1, or every channel on a module would take the "
                               + "same address.");
            }

            rows.Add(new PlcAddressPattern(key, row.Name.Text.Trim(), row.Pattern.Text.Trim(), step));
        }
        // A null Problem means the read succeeded. Refused returns an empty row list together with
        // the message.
        return new PlcPatternTableRead(rows, Problem: null);
    }

    private PatternRow Add(string key, string name, string pattern, int step)
    {
        var row = new PatternRow(key, name, pattern, step);
        AutomationProperties.SetName(row.Key, "Key");
        AutomationProperties.SetName(row.Name, "Name");
        AutomationProperties.SetName(row.Pattern, "Pattern");
        AutomationProperties.SetName(row.Step, "Number step");
        // Every field of every row raises Changed on any text change, so a listener hears about
        // each keystroke.
        foreach (var field in new[] { row.Key, row.Name, row.Pattern, row.Step })
            field.TextChanged += (_, _) => Changed?.Invoke();
        // The handler captures this row, so removing it takes it out of both the list and the
        // panel and then re-checks whether the empty message is needed.
        row.Remove.Click += (_, _) =>
        {
            _patterns.Remove(row);
            _rows.Children.Remove(row.Border);
            _empty.Visibility = _patterns.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            Changed?.Invoke();
        };

        var columns = Columns();
        columns.Children.Add(Cell(0, row.Key));
        columns.Children.Add(Cell(1, row.Name));
        columns.Children.Add(Cell(2, row.Pattern));
        columns.Children.Add(Cell(3, row.Step));
        columns.Children.Add(Cell(4, row.Remove));
        row.Border.Child = columns;

        _patterns.Add(row);
        _rows.Children.Add(row.Border);
        return row;
    }

    private static PlcPatternTableRead Refused(string problem)
        => new(Array.Empty<PlcAddressPattern>(), problem);

    // Fixed key/name/step columns; pattern takes every spare pixel — it is the one that overflows.
    private const double KeyWidth = 84;
    private const double NameWidth = 190;
    private const double StepWidth = 54;
    private const double RemoveWidth = 26;
    private const int DefaultStep = 1;

    private static Grid Columns()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(KeyWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(NameWidth) });
        // Only the pattern column stretches, and it never goes below 110 pixels.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 110 });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(StepWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(RemoveWidth) });
        return grid;
    }

    private static Border Header()
    {
        var columns = Columns();
        columns.Children.Add(Cell(0, HeaderText("Key")));
        columns.Children.Add(Cell(1, HeaderText("Name")));
        columns.Children.Add(Cell(2, HeaderText("Pattern")));
        columns.Children.Add(Cell(3, HeaderText("Step")));
        // The right padding adds the system scroll-bar width. This is because the header sits
        // outside the ScrollViewer while the rows sit inside it, next to its vertical bar.
        return new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(4, 4, 4 + SystemParameters.VerticalScrollBarWidth, 4),
            Child = columns,
        };
    }

    internal static TextBlock HeaderText(string text) => new()
    {
        Text = text,
        FontWeight = FontWeights.SemiBold,
        FontSize = 11,
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>
    /// Sets the attached Grid column on the element and returns that same element, so it can be
    /// added to a grid in one expression.
    /// </summary>
    internal static UIElement Cell(int column, UIElement content)
    {
        Grid.SetColumn(content, column);
        return content;
    }

    internal static readonly Brush RuleBrush = Frozen(Color.FromRgb(0xE2, 0xE2, 0xE2));
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(0x60, 0x64, 0x6A));

    /// <summary>
    /// Freezing makes the brush unchangeable, so one static instance can be shared by the header
    /// and every row.
    /// </summary>
    private static Brush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }

    internal sealed class PatternRow
    {
        public PatternRow(string key, string name, string pattern, int step)
        {
            Border = new Border
            {
                BorderBrush = RuleBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(4, 3, 4, 3),
            };
            Remove = new Button
            {
                Content = "×",
                Width = 22,
                Height = 20,
                ToolTip = "Remove this pattern row",
                VerticalAlignment = VerticalAlignment.Center,
            };
            Key = Field(key, KeyWidth);
            Name = Field(name, NameWidth);
            Pattern = Field(pattern, width: null);
            // Written with the invariant culture, so Read parses it back the same way whatever the
            // user's locale.
            Step = Field(step.ToString(System.Globalization.CultureInfo.InvariantCulture), StepWidth);
            Step.ToolTip = "How much the running number {n} advances per channel. "
                + "1 for bits and bytes; 2 for a 16-bit analogue word (%IW64, %IW66).";
        }

        public Border Border { get; }
        public CommitTextBox Key { get; }
        public CommitTextBox Name { get; }
        public CommitTextBox Pattern { get; }
        public CommitTextBox Step { get; }
        public Button Remove { get; }

        internal static CommitTextBox Field(string baseline, double? width)
        {
            var field = new CommitTextBox
            {
                Baseline = baseline,
                Margin = new Thickness(0, 0, 4, 0),
                FontSize = PanelChrome.BodyFontSize,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // A fixed-width box is 8 pixels narrower than its column and left-aligned. For
            // example, the 84-pixel key column gets a 76-pixel box plus its 4-pixel right margin.
            // The pattern box passes no width and fills its stretching column.
            if (width is { } fixedWidth)
            {
                field.Width = fixedWidth - 8;
                field.HorizontalAlignment = HorizontalAlignment.Left;
            }
            return field;
        }
    }
}

/// <summary>
/// One reading of the editor — either the rows as they stand, or the first thing
/// about them that could not persist.
/// </summary>
public sealed record PlcPatternTableRead(
    IReadOnlyList<PlcAddressPattern> Rows,
    string? Problem);
