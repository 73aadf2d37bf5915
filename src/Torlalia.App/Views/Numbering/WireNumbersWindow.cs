using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Torlalia.App.Documents;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Engine.Numbering;

namespace Torlalia.App.Views.Numbering;

/// <summary>
/// Numbers a project's wires in one answerable list.
///
/// <para>
/// The drawing's own plan — <c>WireNumberer.PlanNumber</c> in Torlalia.Engine — says what
/// each net will be called and what it is called now, and the user reads that list, picks
/// one of the two modes, and applies it or does not. A requirement of this tool is to say
/// what it would do before it does it, so the window shows the change, not the verb:
/// </para>
///
/// <list type="bullet">
/// <item><b>the page</b> — the drawing sheet the net departs from, which is where a
/// technician finds the wire;</item>
/// <item><b>the net</b> — the node its conductors are electrically connected by;</item>
/// <item><b>wires</b> — how many schematic wires carry it;</item>
/// <item><b>now</b> — every number they already agree on, or <c>—</c> for a net that
/// carries none — exactly what the document holds, read back rather than guessed;</item>
/// <item><b>after</b> — the number that is written.</item>
/// </list>
///
/// <para>
/// Conflicts are surfaced rather than patched over: a net whose wires carry two
/// different numbers is listed, and nets the plan leaves alone are listed with the
/// reason. The whole pass lands as one transaction, so one undo restores every wire the
/// pass touched.
/// </para>
///
/// <para>
/// The rows are built once when the window opens and again after every edit to the
/// document.
/// </para>
/// </summary>
public sealed class WireNumbersWindow : Window
{
    private const double PageWidth = 46;
    private const double NetWidth = 52;
    private const double WiresWidth = 58;
    private const double NumberWidth = 96;
    private const double ArrowWidth = 24;

    /// <summary>
    /// Brushes are frozen so the static instances can be shared by every window and row without
    /// change notification.
    /// </summary>
    private static readonly Brush RuleBrush = Frozen(Color.FromRgb(208, 208, 208));
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(96, 100, 106));
    private static readonly Brush RowRuleBrush = Frozen(Color.FromRgb(238, 238, 238));
    private static readonly Brush WarnBrush = Frozen(Color.FromRgb(176, 106, 10));

    private readonly AppDocument _document;
    private readonly RadioButton _fill;
    private readonly RadioButton _renumberAll;
    private readonly StackPanel _rows;
    private readonly Button _apply;
    private readonly TextBlock _summary;
    private readonly TextBlock _note;
    private readonly TextBlock _status;
    private WireNumberPlan? _plan;
    private bool _rebuildQueued;

    /// <param name="document">the drawing whose wires are numbered — renumbered in place</param>
    public WireNumbersWindow(AppDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        _document = document;

        Title = "Wire Numbers";
        Width = 560;
        Height = 560;
        MinWidth = 420;
        MinHeight = 300;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        _fill = new RadioButton
        {
            Content = "Fill unnumbered nets",
            IsChecked = true,
            Margin = new Thickness(0, 0, 0, 2),
            FontSize = PanelChrome.BodyFontSize,
        };
        _renumberAll = new RadioButton
        {
            Content = "Renumber every net",
            Margin = new Thickness(0, 0, 0, 2),
            FontSize = PanelChrome.BodyFontSize,
        };
        _rows = new StackPanel();

        _apply = new Button { Content = " Apply ", IsDefault = true, Margin = new Thickness(6, 0, 0, 0) };
        _apply.Click += (_, _) => Apply();

        _summary = new TextBlock
        {
            FontWeight = FontWeights.SemiBold,
            FontSize = PanelChrome.BodyFontSize,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(10, 10, 10, 4),
        };
        _note = new TextBlock
        {
            Foreground = QuietBrush,
            FontSize = PanelChrome.BodyFontSize,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(10, 0, 10, 8),
        };
        _status = new TextBlock
        {
            Foreground = QuietBrush,
            Margin = new Thickness(10, 4, 10, 5),
            TextTrimming = TextTrimming.CharacterEllipsis,
        };

        var close = new Button { Content = " Close " };
        close.Click += (_, _) => Close();
        _fill.Checked += (_, _) => Rebuild();
        _renumberAll.Checked += (_, _) => Rebuild();

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(10, 8, 10, 10),
        };
        buttons.Children.Add(close);
        buttons.Children.Add(_apply);

        var statusBar = new Border { BorderBrush = RuleBrush, BorderThickness = new Thickness(0, 1, 0, 0), Child = _status };

        var root = new DockPanel();
        // Top-docked children stack in insertion order, so the mode choice, summary, note and
        // header keep this order above the list.
        foreach (UIElement part in new UIElement[] { ModeChoice(), _summary, _note, Header() })
        {
            DockPanel.SetDock(part, Dock.Top);
            root.Children.Add(part);
        }
        // Bottom-docked children also stack in insertion order: the status bar is added first so
        // it sits below the buttons.
        DockPanel.SetDock(statusBar, Dock.Bottom);
        root.Children.Add(statusBar);
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);
        // The last child fills the remaining space because DockPanel's LastChildFill defaults to
        // true, so the list must be added after every docked part.
        root.Children.Add(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _rows,
        });

        Content = root;

        _document.Changes.Changed += OnDocumentChanged;
        // Unsubscribing on close stops the document keeping a closed window alive and rebuilding
        // it on every later edit.
        Closed += (_, _) => _document.Changes.Changed -= OnDocumentChanged;

        // Building once here is what makes Plan non-null from construction on.
        Rebuild();
    }

    /// <summary>
    /// The window's status line changed — numbering, cancellation, failure. A host that
    /// owns a status bar of its own forwards this.
    /// </summary>
    public event Action<string>? StatusChanged;

    /// <summary>The mode the window currently applies with.</summary>
    public WireNumberMode Mode =>
        _renumberAll.IsChecked == true ? WireNumberMode.RenumberAll : WireNumberMode.FillUnnumbered;

    /// <summary>The plan the window currently shows. Never null once the window is open.</summary>
    public WireNumberPlan? Plan => _plan;

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        // Running the base first lets a child that handled Escape, such as an open drop-down, keep
        // it instead of closing the window.
        if (e.Handled || e.Key != Key.Escape)
            return;

        e.Handled = true;
        Close();
    }

    /// <summary>The radio pair, with the warning that belongs to renumbering.</summary>
    private UIElement ModeChoice()
    {
        var stack = new StackPanel
        {
            Margin = new Thickness(10, 10, 10, 2),
        };
        stack.Children.Add(_fill);
        stack.Children.Add(_renumberAll);
        stack.Children.Add(new TextBlock
        {
            Text = "Renumber every net closes every gap and REWRITES numbers that are already on "
                + "the drawing — and on the ferrules in the enclosure. Read the list before you "
                + "apply it.",
            Foreground = WarnBrush,
            FontSize = PanelChrome.BodyFontSize,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(18, 2, 0, 0),
        });

        AutomationProperties.SetName(_fill, "Fill unnumbered nets");
        AutomationProperties.SetName(_renumberAll, "Renumber every net");
        return stack;
    }

    private void OnDocumentChanged(Torlalia.Core.Events.DocumentChange change) => RequestRebuild();

    /// <summary>
    /// Rebuilds on the dispatcher rather than inside the change event: the event fires
    /// while a command list is still mutating, and a plan is a full read of the project.
    /// </summary>
    private void RequestRebuild()
    {
        // Many changes in one command burst queue a single rebuild; the flag is cleared before
        // rebuilding so a change made during the rebuild queues another.
        if (_rebuildQueued)
            return;

        _rebuildQueued = true;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            _rebuildQueued = false;
            Rebuild();
        });
    }

    private void Rebuild()
    {
        var plan = new WireNumberer(
            _document.Project,
            _document.Nets).PlanNumber(Mode, 1);
        _plan = plan;

        // Rows are replaced wholesale because the plan is recomputed from the full project each
        // time, not patched.
        _rows.Children.Clear();
        foreach (WireNumberChange row in plan.Preview)
            _rows.Children.Add(Row(row));

        if (plan.Conflicts.Count > 0)
        {
            _rows.Children.Add(Heading($"{Nets(plan.Conflicts.Count)} already say two things"));
            foreach (WireNumberConflict conflict in plan.Conflicts)
                _rows.Children.Add(Line(conflict.Text, WarnBrush));
        }

        if (plan.Skipped.Count > 0)
        {
            _rows.Children.Add(Heading($"{Nets(plan.Skipped.Count)} left alone"));
            foreach (SkippedNet skipped in plan.Skipped)
                _rows.Children.Add(Line($"Net {skipped.Net} — {skipped.Reason}", QuietBrush));
        }

        _summary.Text = Summary(plan);
        _note.Text = SeriesNote(plan);
        // A no-op plan disables Apply; Apply checks IsNoOp again, since it can also be reached
        // through the default button.
        _apply.IsEnabled = !plan.IsNoOp;
    }

    private string Summary(WireNumberPlan plan)
    {
        // No previewed and no skipped nets means the project has no nets at all, which is distinct
        // from a plan that changes nothing.
        if (plan.Preview.Count == 0 && plan.Skipped.Count == 0)
            return "This project has no nets to number yet — draw some wires.";

        if (plan.IsNoOp)
        {
            return Mode == WireNumberMode.RenumberAll
                ? "Every net already carries exactly the number a renumber would give it."
                : "Every net that carries a wire is already numbered.";
        }

        // Nets and wires are counted separately because one changed net can rewrite several wires.
        return $"{Nets(plan.ChangedCount)} change, {Wires(plan.Assignments.Count)} rewritten.";
    }

    private static string SeriesNote(WireNumberPlan plan)
    {
        if (plan.Series.Count == 0)
            return "One undo step, whatever it numbers.";

        // A series with no members has no first or last number, so only its prefix is shown.
        IEnumerable<string> parts = plan.Series.Select(entry => entry.Count == 0
            ? $"\"{entry.Prefix}\": none"
            : $"{entry.Prefix}{entry.FirstNumber}–{entry.Prefix}{entry.LastNumber} ({Nets(entry.Count)})");
        return "Series: " + string.Join("; ", parts) + ". One undo step, whatever it numbers.";
    }

    private static UIElement Row(WireNumberChange row)
    {
        bool unchanged = !row.Changed;
        Brush? ink = row.HasConflict ? WarnBrush : null;

        var grid = Columns();
        grid.Children.Add(Cell(0, Text(row.PageNumber?.ToString() ?? "—", unchanged, ink)));
        grid.Children.Add(Cell(1, Text(row.Net.ToString(), unchanged, ink)));
        grid.Children.Add(Cell(2, Text(Wires(row.Wires.Count), unchanged, ink)));
        // A net with no existing number shows a dash rather than empty text, so blank never reads
        // as an unread value.
        grid.Children.Add(Cell(3, Text(row.OldNumbers.Count == 0 ? "—" : row.OldNumberText, unchanged, ink)));
        grid.Children.Add(Cell(4, Text("→", unchanged, ink)));

        TextBlock after = Text(row.NewNumber, unchanged, ink);
        if (row.Changed)
            after.FontWeight = FontWeights.SemiBold;
        grid.Children.Add(Cell(5, after));

        return new Border
        {
            BorderBrush = RowRuleBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(10, 3, 10, 3),
            Child = grid,
        };
    }

    private void Apply()
    {
        WireNumberPlan? plan = _plan;
        if (plan is null || plan.IsNoOp)
            return;

        // Only changed rows that already held a number are overwrites; filling an empty net asks
        // nothing.
        int overwritten = plan.Preview.Count(row => row.Changed && row.OldNumbers.Count > 0);
        if (overwritten > 0)
        {
            bool confirmed = Confirm(
                $"Renumber {Nets(plan.ChangedCount)}? {Nets(overwritten)} already carry a number that "
                    + "will be replaced — those wires are labelled in the enclosure.\n\n"
                    + "One undo step puts it all back.",
                "Renumber wires");
            if (!confirmed)
            {
                Status("Numbering cancelled — nothing changed.");
                return;
            }
        }

        // Reached either with no overwrites or after the user said Yes.
        ApplyPlan(plan);
    }

    /// <summary>
    /// Writes a plan, one <c>SetWireNumberCommand</c> per step, inside one transaction
    /// labelled how many nets the pass numbered. Public so the window's edits can be
    /// driven directly; <see cref="Apply"/> is what the UI does.
    /// </summary>
    public void ApplyPlan(WireNumberPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        try
        {
            // Every Execute inside this using block joins one transaction, so one undo reverts the
            // whole pass.
            using var grouping = _document.Stack.BeginTransaction(
                $"Number wires ({plan.ChangedCount} net(s))");

            foreach (WireNumberAssignment assignment in plan.Assignments)
                _document.Stack.Execute(new SetWireNumberCommand(assignment.WireId, assignment.Number));
        }
        catch (InvalidOperationException failure)
        {
            Status($"Numbering failed: {failure.Message}");
            // The rebuild is skipped after a failure, leaving the last plan shown.
            return;
        }

        Status($"Numbered {Wires(plan.Assignments.Count)} across {Nets(plan.ChangedCount)} — one undo step.");
        // Rebuilt at once so the list reflects the new numbers without waiting for the queued
        // rebuild from the change event.
        Rebuild();
    }

    private static Grid Columns()
    {
        var grid = new Grid();
        foreach (double width in new[] { PageWidth, NetWidth, WiresWidth, NumberWidth, ArrowWidth })
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
        // The five fixed widths match the header and every row, so the columns align; the last
        // column takes what is left.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        return grid;
    }

    private static Border Header()
    {
        var grid = Columns();
        grid.Children.Add(Cell(0, HeaderText("Page")));
        grid.Children.Add(Cell(1, HeaderText("Net")));
        grid.Children.Add(Cell(2, HeaderText("Wires")));
        grid.Children.Add(Cell(3, HeaderText("Now")));
        grid.Children.Add(Cell(4, HeaderText("")));
        grid.Children.Add(Cell(5, HeaderText("After")));
        return new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 1, 0, 1),
            Padding = new Thickness(10, 4, 10 + SystemParameters.VerticalScrollBarWidth, 4),
            Child = grid,
        };
    }

    private static TextBlock HeaderText(string text) => new()
    {
        Text = text,
        FontWeight = FontWeights.SemiBold,
        FontSize = 11,
    };

    private static TextBlock Heading(string text) => new()
    {
        Text = text.ToUpperInvariant(),
        FontWeight = FontWeights.SemiBold,
        FontSize = 11,
        Margin = new Thickness(10, 12, 10, 4),
    };

    private static TextBlock Line(string text, Brush ink) => new()
    {
        Text = text,
        Foreground = ink,
        FontSize = PanelChrome.BodyFontSize,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(10, 0, 10, 3),
    };

    private static TextBlock Text(string text, bool quiet, Brush? ink) => new()
    {
        Text = text,
        FontSize = PanelChrome.BodyFontSize,
        Foreground = ink ?? (quiet ? QuietBrush : Brushes.Black),
        TextTrimming = TextTrimming.CharacterEllipsis,
    };

    private static UIElement Cell(int column, UIElement content)
    {
        Grid.SetColumn(content, column);
        return content;
    }

    private bool Confirm(string text, string caption) =>
        MessageBox.Show(this, text, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning)
        == MessageBoxResult.Yes;

    private void Status(string message)
    {
        _status.Text = message;
        StatusChanged?.Invoke(message);
    }

    private static string Nets(int count) => count == 1 ? "1 net" : $"{count} nets";

    private static string Wires(int count) => count == 1 ? "1 wire" : $"{count} wires";

    private static Brush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }
}
