/*
 * Shows a terminal strip's terminals as rows of inline editors, and reports edits as events
 * instead of changing the terminals itself. Show clears and rebuilds every row from a strip and a
 * connection source. It keeps the selection only if that terminal is still on the strip, and it
 * puts keyboard focus back into the matching text field by its field id. Within a row, the editors
 * share local functions that read every cell's current value, so a change to any one cell commits
 * the whole row as a single TerminalRowEdit. The selection lives in _selected and is painted as a
 * row background; validation messages go out through StatusChanged.
 */
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Engine.Terminals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torlalia.App.Views.Terminals;

/// <summary>The selected strip's terminals, editable inline, row by row — Excel on a rail.</summary>
public sealed class TerminalRailTable : UserControl
{
    /// <summary>
    /// Header and rows share these fixed column widths, so their columns line up; Field makes each
    /// text box 8 narrower than its column.
    /// </summary>
    private const double NumberWidth = 80, LevelWidth = 56, KindWidth = 122, CsaWidth = 74, JumperWidth = 62,
        BridgeWidth = 62, ConnectionWidth = 150;

    // Resting-state shades: selected row, light rules, and grey body text.
    private static readonly Brush SelectedBrush = Frozen(Color.FromRgb(220, 231, 246));
    private static readonly Brush RuleBrush = Frozen(Color.FromRgb(226, 226, 226));
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(96, 100, 106));

    /// <summary>
    /// Null while no strip is shown; Commit drops edits in that state.
    /// </summary>
    private StripId? _stripId;
    private TerminalId? _selected;
    private readonly StackPanel _rows = new();
    /// <summary>
    /// The header sits outside the ScrollViewer, so its right padding adds the system vertical
    /// scroll bar width to match the space the bar takes beside the rows.
    /// </summary>
    private readonly Border _header = new()
    {
        BorderBrush = RuleBrush, BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(4, 4, 4 + SystemParameters.VerticalScrollBarWidth, 4),
    };
    private readonly TextBlock _empty = new()
    {
        Foreground = QuietBrush, FontSize = PanelChrome.BodyFontSize, Margin = new Thickness(8, 10, 8, 8), TextWrapping = TextWrapping.Wrap,
    };
    /// <summary>
    /// Holds only the text fields made by Field (number and cross-section), keyed by an id built
    /// from the field kind and terminal id; Show clears and refills it on each rebuild.
    /// </summary>
    private readonly System.Collections.Generic.List<(string Id, Control Control)> _fields = [];

    public TerminalRailTable()
    {
        var scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = _rows,
        };
        // Starts without the Level and Bridge columns; Show replaces the header once it knows the
        // strip's blocks.
        _header.Child = HeaderGrid(false);
        DockPanel.SetDock(_header, Dock.Top);
        DockPanel.SetDock(_empty, Dock.Top);
        var root = new DockPanel();
        root.Children.Add(_header);
        root.Children.Add(_empty);
        // As the DockPanel's last child, the scroller fills the space left under the top-docked
        // header and message.
        root.Children.Add(scroller);
        Content = root;
    }

    /// <summary>A terminal row's fields committed together — one Excel Tab, not four.</summary>
    public sealed record TerminalRowEdit(
        TerminalId Id, string Number, TerminalKind Kind, double CsaMm2, bool JumperToNext,
        string? BlockId, bool JumperToNextLevel);

    /// <summary>A row's editable fields were committed: number, kind, cross-section, jumper and bridge.</summary>
    public event Action<TerminalRowEdit>? RowCommitted;
    public event Action? SelectionChanged;
    public event Action<string>? StatusChanged;

    public TerminalId? SelectedTerminal => _selected;
    /// <summary>
    /// Sets the selection without repainting rows or raising SelectionChanged; it shows on the next
    /// Show, which drops it if the terminal is not on the strip.
    /// </summary>
    public void Select(TerminalId? id) => _selected = id;

    public void Show(TerminalStrip? strip, ITerminalConnectionSource connections)
    {
        ArgumentNullException.ThrowIfNull(connections);
        // Read before the rows are cleared. With no focused field, the default tuple gives a null
        // Id, and RestoreFocus then does nothing.
        var focusedField = _fields.FirstOrDefault(field => field.Control.IsKeyboardFocusWithin).Id;

        _fields.Clear();
        _rows.Children.Clear();
        _stripId = strip?.Id;
        var priorSelection = _selected;
        // The selection is cleared when there is no strip, nothing is picked, or the picked
        // terminal is no longer on the strip.
        if (strip is null || _selected is not { } picked || TerminalNumbering.IndexOf(strip, picked) < 0)
            _selected = null;

        var blocks = strip is null ? Array.Empty<TerminalBlock>() : TerminalBlocks.Of(strip);
        // The Level and Bridge columns appear only if at least one block has more than one level;
        // if every block is single-level, neither header nor rows get them.
        var showBlockColumns = blocks.Any(block => !block.IsSingleLevel);
        _header.Child = HeaderGrid(showBlockColumns);
        if (strip is null)
        {
            _empty.Text = "Select a strip on the left.";
            _empty.Visibility = Visibility.Visible;
        }
        else if (strip.Terminals.Count == 0)
        {
            _empty.Text = $"{strip.Tag} has no terminals yet — use Add Terminal.";
            _empty.Visibility = Visibility.Visible;
        }
        else
        {
            _empty.Visibility = Visibility.Collapsed;
            foreach (var terminal in strip.Terminals)
                _rows.Children.Add(Row(strip.Id, terminal, connections, blocks, showBlockColumns));
        }

        // New fields reuse ids such as "number." plus the terminal id, so focus lands on the
        // rebuilt box for the same terminal and cell.
        RestoreFocus(focusedField);
        // Only Show's own clearing can change the selection here, so the event fires just when a
        // selected terminal vanished or the strip went away.
        if (_selected != priorSelection) SelectionChanged?.Invoke();
    }

    private Border Row(
        StripId stripId,
        Terminal terminal,
        ITerminalConnectionSource connections,
        IReadOnlyList<TerminalBlock> blocks,
        bool showBlockColumns)
    {
        var number = Field($"number.{terminal.Id}", terminal.Number, NumberWidth);

        var kind = new ComboBox { Width = 114, FontSize = PanelChrome.BodyFontSize, VerticalAlignment = VerticalAlignment.Center };

        var csa = Field($"csa.{terminal.Id}", TerminalFields.CsaText(terminal.CsaMm2), CsaWidth);

        var jumper = new CheckBox
        {
            IsChecked = terminal.JumperToNext, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "Comb bridge to the same level of the next block on the rail",
        };
        // Items follow the order of TerminalFields.Kinds, so SelectedIndex maps straight back to a
        // kind. Selecting here happens before the SelectionChanged handler is attached, so it does
        // not commit.
        foreach (var k in TerminalFields.Kinds)
        {
            kind.Items.Add(TerminalFields.LabelOf(k));
            if (k == terminal.Kind) kind.SelectedIndex = kind.Items.Count - 1;
        }
        foreach (var control in new[] { (Control)number, kind, csa, jumper })
            AutomationProperties.SetName(control, control == number ? "Number" : control == kind ? "Kind" : control == csa ? "Cross-section in mm²" : "Jumper to next terminal");

        var (level, levelCount) = TerminalBlockFields.LevelOf(blocks, terminal);
        var bridge = showBlockColumns ? VerticalBridge(blocks, terminal) : null;

        number.Committed += value =>
        {
            if (value.Length == 0)
            {
                number.Baseline = terminal.Number; // never invent a number
                StatusChanged?.Invoke("A terminal number cannot be empty.");
                return;
            }
            // The other cells contribute their current values, so one commit carries the whole
            // row.
            Commit(terminal, value, SelectedKind(), Csa(), jumper.IsChecked == true, Bridge());
        };
        kind.SelectionChanged += (_, _) =>
        {
            // Selecting the kind the terminal already has commits nothing.
            if (SelectedKind() == terminal.Kind) return;
            Commit(terminal, NumberText(), SelectedKind(), Csa(), jumper.IsChecked == true, Bridge());
        };
        csa.Committed += value =>
        {
            if (!TerminalFields.TryParseCsa(value, out var area))
            {
                csa.Baseline = TerminalFields.CsaText(terminal.CsaMm2); // never invent a value
                StatusChanged?.Invoke("Cross-section must be a positive number of mm², e.g. 2.5.");
                return;
            }
            Commit(terminal, NumberText(), SelectedKind(), area, jumper.IsChecked == true, Bridge());
        };
        jumper.Click += (_, _) =>
        {
            // Commits only when the box now differs from the model.
            if ((jumper.IsChecked == true) == terminal.JumperToNext) return;
            Commit(terminal, NumberText(), SelectedKind(), Csa(), jumper.IsChecked == true, Bridge());
        };
        if (bridge is not null)
            bridge.Click += (_, _) =>
            {
                if (Bridge() == terminal.JumperToNextLevel) return;
                Commit(terminal, NumberText(), SelectedKind(), Csa(), jumper.IsChecked == true, Bridge());
            };

        // Falls back to the terminal's own kind when nothing is selected, e.g. when its kind was
        // not in the list.
        TerminalKind SelectedKind() =>
            kind.SelectedIndex >= 0 && kind.SelectedIndex < TerminalFields.Kinds.Count
                ? TerminalFields.Kinds[kind.SelectedIndex]
                : terminal.Kind;
        // Unparseable cross-section text falls back to the model value, so a half-typed entry in
        // that cell does not leak into another cell's commit.
        double Csa() => TerminalFields.TryParseCsa(csa.Text, out var a) ? a : terminal.CsaMm2;
        // Without a bridge box (single-level layout), the model's existing bridge flag is passed
        // on, so commits from other cells do not clear it.
        bool Bridge() => bridge?.IsChecked == true || (bridge is null && terminal.JumperToNextLevel);
        string NumberText()
        {
            var typed = number.Text.Trim();
            // A blank number box keeps the terminal's current number when another cell commits.
            return typed.Length == 0 ? terminal.Number : typed;
        }

        var (internalText, externalText) = connections.ConnectionsFor(stripId, terminal.Id);

        // Cell order must match HeaderGrid; bridge is non-null exactly when showBlockColumns is
        // true, so Level and Bridge appear or vanish together.
        var cells = new List<(double Width, UIElement Element)>
        {
            (NumberWidth, number),
        };
        if (showBlockColumns)
            cells.Add((LevelWidth, LevelCell(level, levelCount)));
        cells.Add((KindWidth, kind));
        cells.Add((CsaWidth, csa));
        cells.Add((JumperWidth, jumper));
        if (bridge is not null) cells.Add((BridgeWidth, bridge));
        cells.Add((ConnectionWidth, Connection(internalText)));
        cells.Add((ConnectionWidth, Connection(externalText)));

        var row = new Border
        {
            BorderBrush = RuleBrush, BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(4, 3, 4, 3),
            Background = terminal.Id == _selected ? SelectedBrush : Brushes.Transparent,
            Child = Table(cells),
            Tag = terminal.Id,
        };
        // PreviewMouseDown tunnels down from the row, so the row is selected even when an editor
        // inside handles the click.
        row.PreviewMouseDown += (_, _) => SetSelected(terminal.Id);
        row.GotKeyboardFocus += (_, _) => SetSelected(terminal.Id);
        return row;
    }

    /// <summary>
    /// The box is always created but disabled when no level above exists, so the column keeps its
    /// layout on every row.
    /// </summary>
    private static CheckBox? VerticalBridge(IReadOnlyList<TerminalBlock> blocks, Terminal terminal)
    {
        var hasLevelAbove = TerminalBlockFields.HasLevelAbove(blocks, terminal);
        var box = new CheckBox
        {
            IsChecked = terminal.JumperToNextLevel,
            IsEnabled = hasLevelAbove,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = hasLevelAbove ? "Bridge to the level above" : "No level above this one to bridge to.",
        };
        AutomationProperties.SetName(box, "Bridge to the level above");
        return box;
    }

    private static TextBlock LevelCell(int level, int levelCount) => new()
    {
        Text = TerminalBlockFields.LevelText(level, levelCount),
        Foreground = levelCount > 1 ? Brushes.Black : QuietBrush,
        FontSize = PanelChrome.BodyFontSize,
        VerticalAlignment = VerticalAlignment.Center,
    };

    private void SetSelected(TerminalId id)
    {
        // Re-selecting the same terminal neither repaints nor raises the event.
        if (_selected == id) return;
        _selected = id;
        foreach (var row in _rows.Children.OfType<Border>())
            row.Background = row.Tag is TerminalId rowId && rowId == id ? SelectedBrush : Brushes.Transparent;
        // Repaints every row rather than tracking the previous one.
        SelectionChanged?.Invoke();
    }

    private void Commit(Terminal terminal, string number, TerminalKind kind, double csa, bool jumper, bool bridge)
    {
        if (_stripId is null) return;
        // The terminal's BlockId is passed through unchanged, since the row has no control for it.
        RowCommitted?.Invoke(new TerminalRowEdit(terminal.Id, number, kind, csa, jumper, terminal.BlockId, bridge));
    }

    private CommitTextBox Field(string id, string baseline, double width)
    {
        var box = new CommitTextBox { FieldId = id, Baseline = baseline, Width = width - 8, Margin = new Thickness(0), FontSize = PanelChrome.BodyFontSize };
        // Registered so Show can find a focused field and restore focus to its replacement.
        _fields.Add((id, box));
        return box;
    }

    private void RestoreFocus(string fieldId)
    {
        // Null or empty means no field had focus before the rebuild.
        if (string.IsNullOrEmpty(fieldId)) return;

        var field = _fields.FirstOrDefault(entry => entry.Id == fieldId).Control;
        // An unknown id yields the default tuple's null Control, which fails this type test.
        if (field is not TextBox text) return;

        text.Focus();
        // Puts the caret at the end, so typing resumes after the existing text.
        text.CaretIndex = text.Text.Length;
    }

    private static Grid Table(IReadOnlyList<(double Width, UIElement Element)> cells)
    {
        var grid = new Grid();
        for (var i = 0; i < cells.Count; i++)
        {
            // Fixed pixel widths: the columns do not stretch with the control.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cells[i].Width) });
            Grid.SetColumn(cells[i].Element, i);
            grid.Children.Add(cells[i].Element);
        }
        return grid;
    }

    private static Grid HeaderGrid(bool showBlockColumns)
    {
        var cells = new List<(double Width, UIElement Element)>
        {
            (NumberWidth, HeaderText("Number")),
        };
        if (showBlockColumns) cells.Add((LevelWidth, HeaderText("Level")));
        cells.Add((KindWidth, HeaderText("Kind")));
        cells.Add((CsaWidth, HeaderText("mm²")));
        cells.Add((JumperWidth, HeaderText("Jumper")));
        if (showBlockColumns) cells.Add((BridgeWidth, HeaderText("Bridge")));
        cells.Add((ConnectionWidth, HeaderText("Internal")));
        cells.Add((ConnectionWidth, HeaderText("External")));
        return Table(cells);
    }

    /// <summary>
    /// Header text uses a fixed size of 11 and a semi-bold weight.
    /// </summary>
    private static TextBlock HeaderText(string text) => new() { Text = text, FontWeight = FontWeights.SemiBold, FontSize = 11, VerticalAlignment = VerticalAlignment.Center };

    /// <summary>Connections are context, not a second form — quiet, one truncated line each.</summary>
    private static TextBlock Connection(string text) => new()
    {
        Text = string.IsNullOrWhiteSpace(text) ? "—" : text,
        Foreground = QuietBrush,
        FontSize = PanelChrome.BodyFontSize,
        VerticalAlignment = VerticalAlignment.Center,
        TextTrimming = TextTrimming.CharacterEllipsis,
        ToolTip = string.IsNullOrWhiteSpace(text) ? null : text,
    };

    /// <summary>
    /// A frozen brush cannot be changed, so these static brushes can be shared by every row and
    /// instance.
    /// </summary>
    private static Brush Frozen(Color colour) { var brush = new SolidColorBrush(colour); brush.Freeze(); return brush; }
}
