using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Torlalia.Core.Documents;
using Torlalia.Engine.Plc;

namespace Torlalia.App.Views.Plc;

/// <summary>
/// The rack being composed — one row per module: its kind (a key of the project's address-pattern
/// table), channel count, rack slot, start number, an optional number step of its own and the
/// description every channel starts from. <see cref="Read"/> turns the rows into the
/// <see cref="PlcModuleSpec"/>s the configurator plans from; the range rules are the configurator's.
/// </summary>
public sealed class PlcModuleTable : UserControl
{
    /// <summary>A new row's channel count — the common 16-channel card.</summary>
    private const int DefaultChannelCount = 16;

    private readonly StackPanel _rows = new();
    private readonly List<ModuleRow> _modules = [];
    private IReadOnlyList<PlcAddressPattern> _kinds = [];

    public PlcModuleTable()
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
        stack.Children.Add(header);
        stack.Children.Add(scroll);
        Content = stack;
    }

    /// <summary>Raised on every edit, added or removed row.</summary>
    public event Action? Changed;

    /// <summary>The rack slots the open device already occupies; a new row never proposes one of them.</summary>
    public Func<IReadOnlyCollection<int>>? DeviceSlots { get; set; }

    /// <summary>The kinds the rows offer: this project's address patterns. A row keeps its kind even when the table no longer has it.</summary>
    public void ShowKinds(IReadOnlyList<PlcAddressPattern> patterns)
    {
        ArgumentNullException.ThrowIfNull(patterns);
        _kinds = patterns;
        foreach (var row in _modules)
            FillKinds(row.Kind, KindOf(row));
    }

    /// <summary>Adds a row in the lowest rack slot neither the device nor another row holds.</summary>
    public void AddModule()
    {
        var taken = new HashSet<int>(DeviceSlots?.Invoke() ?? []);
        foreach (var row in _modules)
            if (TryWhole(row.Slot.Text, out var slot))
                taken.Add(slot);
        var next = 0;
        while (taken.Contains(next))
            next++;

        Add(_kinds.Count > 0 ? _kinds[0].Key : "", next);
        Changed?.Invoke();
    }

    /// <summary>Removes every row.</summary>
    public void Clear()
    {
        _modules.Clear();
        _rows.Children.Clear();
    }

    /// <summary>The rows as module specs, or, in <see cref="PlcModuleTableRead.Problem"/>, the first row that cannot be read.</summary>
    public PlcModuleTableRead Read()
    {
        var modules = new List<PlcModuleSpec>(_modules.Count);
        for (var i = 0; i < _modules.Count; i++)
        {
            var row = _modules[i];
            var kind = KindOf(row);
            var name = $"Module {i + 1}" + (kind.Length == 0 ? "" : $" ({kind})");
            if (!TryWhole(row.Channels.Text, out var channels))
                return Refused(name, "channel count", row.Channels.Text);
            if (!TryWhole(row.Slot.Text, out var slot))
                return Refused(name, "rack slot", row.Slot.Text);
            if (!TryWhole(row.Start.Text, out var start))
                return Refused(name, "start number", row.Start.Text);
            // A blank step follows the pattern table's own step.
            int? step = null;
            if (row.Step.Text.Trim().Length > 0)
            {
                if (!TryWhole(row.Step.Text, out var own))
                    return Refused(name, "step", row.Step.Text);
                step = own;
            }
            modules.Add(new PlcModuleSpec(kind, channels, slot, start, step, row.Description.Text.Trim()));
        }
        return new PlcModuleTableRead(modules, Problem: null);
    }

    private static PlcModuleTableRead Refused(string module, string field, string typed)
    {
        var text = typed.Trim();
        return new(Array.Empty<PlcModuleSpec>(),
            $"{module}: {field} is {(text.Length == 0 ? "blank" : "\"" + text + "\"")}, not a whole number.");
    }

    private static bool TryWhole(string text, out int value) =>
        int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

    private static string KindOf(ModuleRow row) => row.Kind.SelectedItem as string ?? "";

    /// <summary>The kind list's items are the pattern keys, the pattern name in the tooltip; a kind the table lacks stays listed.</summary>
    private void FillKinds(ComboBox combo, string selected)
    {
        combo.Items.Clear();
        foreach (var pattern in _kinds)
            combo.Items.Add(pattern.Key);
        if (selected.Length > 0 && !_kinds.Any(pattern => string.Equals(pattern.Key, selected, StringComparison.OrdinalIgnoreCase)))
            combo.Items.Add(selected);
        combo.SelectedItem = combo.Items.Cast<string>()
            .FirstOrDefault(key => string.Equals(key, selected, StringComparison.OrdinalIgnoreCase));
        combo.ToolTip = string.Join("\n", _kinds.Select(pattern => $"{pattern.Key} — {pattern.Name}: {pattern.Pattern}"));
    }

    private void Add(string kind, int slot)
    {
        var row = new ModuleRow(slot);
        FillKinds(row.Kind, kind);
        AutomationProperties.SetName(row.Kind, "Kind");
        AutomationProperties.SetName(row.Channels, "Channels");
        AutomationProperties.SetName(row.Slot, "Rack slot");
        AutomationProperties.SetName(row.Start, "Start number");
        AutomationProperties.SetName(row.Step, "Number step");
        AutomationProperties.SetName(row.Description, "Description prefix");
        row.Kind.SelectionChanged += (_, _) => Changed?.Invoke();
        foreach (var field in new[] { row.Channels, row.Slot, row.Start, row.Step, row.Description })
            field.TextChanged += (_, _) => Changed?.Invoke();
        row.Remove.Click += (_, _) =>
        {
            _modules.Remove(row);
            _rows.Children.Remove(row.Border);
            Changed?.Invoke();
        };

        var columns = Columns();
        columns.Children.Add(Cell(0, row.Kind));
        columns.Children.Add(Cell(1, row.Channels));
        columns.Children.Add(Cell(2, row.Slot));
        columns.Children.Add(Cell(3, row.Start));
        columns.Children.Add(Cell(4, row.Step));
        columns.Children.Add(Cell(5, row.Description));
        columns.Children.Add(Cell(6, row.Remove));
        row.Border.Child = columns;

        _modules.Add(row);
        _rows.Children.Add(row.Border);
    }

    private const double KindWidth = 90;
    private const double NumberWidth = 64;
    private const double RemoveWidth = 26;

    private static Grid Columns()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(KindWidth) });
        for (var i = 0; i < 4; i++)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(NumberWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 110 });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(RemoveWidth) });
        return grid;
    }

    private static Border Header()
    {
        var columns = Columns();
        columns.Children.Add(Cell(0, HeaderText("Kind")));
        columns.Children.Add(Cell(1, HeaderText("Channels")));
        columns.Children.Add(Cell(2, HeaderText("Slot")));
        columns.Children.Add(Cell(3, HeaderText("Start")));
        columns.Children.Add(Cell(4, HeaderText("Step")));
        columns.Children.Add(Cell(5, HeaderText("Description")));
        return new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(4, 4, 4 + SystemParameters.VerticalScrollBarWidth, 4),
            Child = columns,
        };
    }

    // The header text, cell placement and rule brush are the pattern table's, so the two tables
    // in the window read alike.
    private static TextBlock HeaderText(string text) => PlcPatternTable.HeaderText(text);

    private static UIElement Cell(int column, UIElement content) => PlcPatternTable.Cell(column, content);

    private static Brush RuleBrush => PlcPatternTable.RuleBrush;

    private sealed class ModuleRow
    {
        public ModuleRow(int slot)
        {
            Border = new Border
            {
                BorderBrush = RuleBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(4, 3, 4, 3),
            };
            Kind = new ComboBox
            {
                Width = KindWidth - 8,
                FontSize = PanelChrome.BodyFontSize,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Remove = new Button
            {
                Content = "×",
                Width = 22,
                Height = 20,
                ToolTip = "Remove this module",
                VerticalAlignment = VerticalAlignment.Center,
            };
            Channels = Field(DefaultChannelCount.ToString(CultureInfo.InvariantCulture), NumberWidth);
            Slot = Field(slot.ToString(CultureInfo.InvariantCulture), NumberWidth);
            Start = Field("0", NumberWidth);
            Start.ToolTip = "The running number {n} the module's first channel carries.";
            Step = Field("", NumberWidth);
            Step.ToolTip = "How far {n} advances per channel. Blank follows the pattern table's step.";
            Description = Field("", width: null);
            Description.ToolTip = "What every channel's description starts from; the channel index follows it.";
        }

        public Border Border { get; }
        public ComboBox Kind { get; }
        public CommitTextBox Channels { get; }
        public CommitTextBox Slot { get; }
        public CommitTextBox Start { get; }
        public CommitTextBox Step { get; }
        public CommitTextBox Description { get; }
        public Button Remove { get; }

        // The fields are the pattern table's, so the two tables' rows read alike.
        private static CommitTextBox Field(string baseline, double? width) => PlcPatternTable.PatternRow.Field(baseline, width);
    }
}

/// <summary>
/// One reading of the module table — the modules as they stand, or the first row that could not be
/// read.
/// </summary>
public sealed record PlcModuleTableRead(
    IReadOnlyList<PlcModuleSpec> Modules,
    string? Problem);
