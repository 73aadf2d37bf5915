/*
 * Shows the project's plugs as a table of editable rows, each edit running as a command on the
 * document's stack. The constructor builds the layout, subscribes to document changes and builds
 * the rows once. Every document change, including the ones this window's own rows execute, asks
 * for a rebuild. Those requests collapse into one background dispatch, and that dispatch discards
 * every row and creates them again, restoring the scroll offset and, after a commit, the focused
 * field. While a focused field holds uncommitted text, the rebuild waits until that field loses
 * focus, so the keystrokes survive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Events;

namespace Torlalia.App.Views.Plugs;

/// <summary>
/// The multi-pin-plug library as a modeless window. Each row owns one plug and edits it through
/// a command — tag, gender and pin count through <see cref="UpdatePlugCommand"/> — so it shares the main
/// window's undo history. Pin bindings are not editable here: binding is done on the placed
/// plug symbol in the properties panel.
///
/// Deleting a plug is allowed even with graphics bound — dangling bindings are a checkable state
/// — and the Bound column carries that fact before the button does.
/// </summary>
public sealed class PlugsWindow : Window
{
    /// <summary>
    /// The header and every row build their grids through Columns, so these widths keep the header
    /// cells lined up with the row cells.
    /// </summary>
    private const double TagWidth = 110, GenderWidth = 130, PinsWidth = 60;

    /// <summary>
    /// Frozen brushes cannot change, so one static instance can be shared by every window.
    /// </summary>
    private static readonly Brush RuleBrush = Frozen(Color.FromRgb(0xD0, 0xD0, 0xD0));
    private static readonly Brush RowRuleBrush = Frozen(Color.FromRgb(0xEE, 0xEE, 0xEE));
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(0x60, 0x64, 0x6A));

    private readonly AppDocument _document;
    private readonly StackPanel _body = new();
    private readonly ScrollViewer _scroller;
    private readonly TextBlock _status = new()
    {
        Foreground = QuietBrush,
        Margin = new Thickness(10, 4, 10, 5),
        TextTrimming = TextTrimming.CharacterEllipsis,
    };
    /// <summary>
    /// Holds one entry for each text field in the rows currently shown and is cleared on every
    /// rebuild. MidEdit scans it for pending keystrokes, and Rebuild scans it to find the new box
    /// that should take focus.
    /// </summary>
    private readonly List<(PlugId Plug, string FieldId, CommitTextBox Box)> _fields = new();

    /// <summary>
    /// Set after a committed edit or an add, and used up by the next Rebuild. The box that had
    /// focus is thrown away by the rebuild, so focus must be moved to its replacement, found by
    /// plug and field id.
    /// </summary>
    private (PlugId Plug, string FieldId)? _refocus;
    /// <summary>
    /// True from the BeginInvoke until its callback runs, so several changes raised in one dispatch
    /// cause only one rebuild.
    /// </summary>
    private bool _rebuildQueued;
    /// <summary>
    /// Set when Rebuild was skipped because a field was mid-edit. The field's LostKeyboardFocus
    /// handler clears it and asks for the rebuild again.
    /// </summary>
    private bool _deferredWhileEditing;

    /// <summary>Describes what just happened; the main window mirrors it into its status line.</summary>
    public event System.Action<string>? StatusChanged;

    public PlugsWindow(AppDocument document)
    {
        System.ArgumentNullException.ThrowIfNull(document);
        _document = document;

        Title = "Plugs";
        Width = 620;
        Height = 420;
        MinWidth = 480;
        MinHeight = 260;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // Horizontal scrolling is off, so the star-sized Bound column takes up whatever width the
        // window gives the rows.
        _scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _body,
        };
        var add = new Button { Content = " Add Plug ", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(10, 8, 10, 8) };
        add.Click += (_, _) => AddPlug();

        var root = new DockPanel();
        var intro = new TextBlock
        {
            Text = "Multi-pin plugs and their pin references (XC1-5). Bind a placed plug symbol to a pin in the "
                 + "properties panel; rename, re-spec or remove the plugs themselves here.",
            Foreground = QuietBrush, FontSize = PanelChrome.BodyFontSize, TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(10, 8, 10, 4),
        };
        // DockPanel fills the remaining space with its last child, so _scroller is added last. The
        // status line is added before the Add button, which places it below the button at the
        // bottom edge.
        DockPanel.SetDock(intro, Dock.Top);
        var header = TableHeader();
        DockPanel.SetDock(header, Dock.Top);
        var statusHost = new Border { BorderBrush = RuleBrush, BorderThickness = new Thickness(0, 1, 0, 0), Child = _status };
        DockPanel.SetDock(statusHost, Dock.Bottom);
        DockPanel.SetDock(add, Dock.Bottom);
        root.Children.Add(intro);
        root.Children.Add(header);
        root.Children.Add(statusHost);
        root.Children.Add(add);
        root.Children.Add(_scroller);
        Content = root;

        _document.Changes.Changed += OnDocumentChanged;
        // Unsubscribing on Closed keeps the document from calling into a window that has closed.
        Closed += (_, _) => _document.Changes.Changed -= OnDocumentChanged;

        // The first build runs directly rather than through RequestRebuild, so the rows exist
        // before the window is shown.
        Rebuild();
        Status(_document.Project.Plugs.Count == 0
            ? "No plugs yet — Add Plug creates one, and so does binding a plug symbol in the properties panel."
            : "Edits here share the main window's undo history.");
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        // Only an Escape that no handler has taken closes the window. Marking it handled stops it
        // from reaching the focused control.
        if (e.Handled || e.Key != Key.Escape) return;
        e.Handled = true;
        Close();
    }

    private void OnDocumentChanged(DocumentChange change) => RequestRebuild();

    /// <summary>
    /// A command landing inside a row's edit borrows the dispatch to the input's commit; rebuilding
    /// later from the same dispatch would delete what it acts on, so the rebuild is deferred.
    /// </summary>
    private void RequestRebuild()
    {
        // Any further request made before the queued rebuild runs is absorbed by it.
        if (_rebuildQueued) return;
        _rebuildQueued = true;
        // Background priority runs after input handling, so the commit or click handler that
        // executed the command has returned before its row is torn down.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
        {
            // The flag is cleared before Rebuild, so a change raised from here on queues a fresh
            // rebuild instead of being lost.
            _rebuildQueued = false;
            Rebuild();
        }));
    }

    private void Rebuild()
    {
        if (MidEdit())
        {
            _deferredWhileEditing = true;
            return;
        }

        // Clearing the rows collapses the scroll extent, so the offset is captured first and
        // restored afterwards.
        double scroll = _scroller.VerticalOffset;
        _fields.Clear();
        _body.Children.Clear();
        var plugs = _document.Project.Plugs;
        if (plugs.Count == 0)
        {
            _body.Children.Add(new TextBlock
            {
                Text = "No plugs yet.",
                Foreground = QuietBrush, FontSize = PanelChrome.BodyFontSize,
                Margin = new Thickness(10, 10, 10, 8),
            });
        }
        else
        {
            foreach (var plug in plugs)
                _body.Children.Add(Row(plug));
        }

        // Forcing a layout pass measures the new extent, so the restored offset is not limited by
        // the empty list.
        _body.UpdateLayout();
        _scroller.ScrollToVerticalOffset(scroll);

        // For example, renaming XC1 in its tag box sets the refocus to (XC1's id, "tag"). The
        // rebuild then focuses the new tag box of that plug and puts the caret after its text.
        if (_refocus is { } want)
        {
            _refocus = null;
            foreach (var (plug, field, box) in _fields)
            {
                if (plug != want.Plug || field != want.FieldId) continue;
                box.Focus();
                box.CaretIndex = box.Text.Length;
                return;
            }
        }
    }

    /// <summary>True while any row field holds unreverted keystrokes — swapping the list then would lose them.</summary>
    private bool MidEdit() => _fields.Any(entry =>
        entry.Box.IsKeyboardFocusWithin && entry.Box.Text.Trim() != entry.Box.Baseline);

    /// <summary>
    /// Each handler closes over this plug snapshot. Every command passes the snapshot's other
    /// values unchanged, so each edit alters exactly one property.
    /// </summary>
    private UIElement Row(Plug plug)
    {
        var grid = Columns();

        var tag = Field(plug.Id, "tag", plug.Tag, (value, box) =>
        {
            // Rejecting an empty tag resets the box's baseline to the current tag and reports the
            // kept tag. No command runs.
            if (value.Length == 0)
            {
                box.Baseline = plug.Tag;
                return (false, $"A plug needs a tag — {plug.Tag} kept.");
            }
            _document.Stack.Execute(new UpdatePlugCommand(plug.Id, value, plug.Gender, plug.PinCount));
            return (true, $"Renamed to {value} — every {value} pin reference follows.");
        });
        AutomationProperties.SetName(tag, $"Tag of {plug.Tag}");
        grid.Children.Add(Cell(0, tag));

        var gender = new ComboBox { FontSize = PanelChrome.BodyFontSize, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
        AutomationProperties.SetName(gender, $"Gender of {plug.Tag}");
        // Items are added in the order of PlugFields.Genders, so SelectedIndex maps straight back
        // to a gender by position.
        foreach (var pick in PlugFields.Genders)
        {
            gender.Items.Add(PlugFields.LabelOf(pick));
            // The initial selection is made before SelectionChanged is attached, so building the
            // row does not execute a command.
            if (pick == plug.Gender) gender.SelectedIndex = gender.Items.Count - 1;
        }
        gender.SelectionChanged += (_, _) =>
        {
            int at = gender.SelectedIndex;
            // No command runs for index -1 (nothing selected), for an index past the gender list,
            // or for the gender the plug already has.
            if (at < 0 || at >= PlugFields.Genders.Count || PlugFields.Genders[at] == plug.Gender) return;
            _document.Stack.Execute(new UpdatePlugCommand(plug.Id, plug.Tag, PlugFields.Genders[at], plug.PinCount));
            // When Word returns null, the fallback phrase is used for the status text.
            Status(plug.Tag + " is now " + (PlugFields.Word(PlugFields.Genders[at]) ?? "a plug and socket pair") + ".");
        };
        grid.Children.Add(Cell(1, gender));

        var pins = Field(plug.Id, "pins", plug.PinCount.ToString(System.Globalization.CultureInfo.InvariantCulture), (value, box) =>
        {
            // A value that fails to parse restores the baseline to the current count, and nothing
            // is executed.
            if (!PlugFields.TryParsePinCount(value, out var count))
            {
                box.Baseline = plug.PinCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                return (false, "Pin count must be a whole number of 1 or more.");
            }
            _document.Stack.Execute(new UpdatePlugCommand(plug.Id, plug.Tag, plug.Gender, count));
            return (true, $"{plug.Tag} is now {PlugFields.Pins(count)}.");
        });
        AutomationProperties.SetName(pins, $"Pin count of {plug.Tag}");
        grid.Children.Add(Cell(2, pins));
        // The count is taken when the row is built and reused by the label, the tooltip and the
        // removal status. For 3 bound pins on a 5-pin plug, the label reads "3 of 5 bound".
        int bound = PlugFields.BoundPins(_document.Project, plug.Id).Count;
        grid.Children.Add(Cell(3, new TextBlock
        {
            Text = bound == 0 ? "nothing bound" : $"{bound} of {plug.PinCount} bound",
            Foreground = QuietBrush, FontSize = PanelChrome.BodyFontSize, VerticalAlignment = VerticalAlignment.Center,
        }));

        // Removing a connected plug is allowed — dangling bindings are a checkable project state
        // (Check Project's plug rule) — so the tooltip names what would dangle rather than blocks.
        var remove = new Button
        {
            Content = "Delete", FontSize = 11,
            Padding = new Thickness(8, 0, 8, 1),
            HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center,
            ToolTip = bound == 0 ? $"Remove {plug.Tag}. Undoable."
                : $"Remove {plug.Tag}. Its {bound} bound graphic{(bound == 1 ? "" : "s")} stay on the "
                + "sheets with dangling bindings, which Check Project reports. Undoable.",
        };
        // The status uses the bound count captured when this row was built, which is current
        // because each change rebuilds the rows.
        remove.Click += (_, _) =>
        {
            _document.Stack.Execute(new RemovePlugCommand(plug.Id));
            Status(bound == 0 ? $"Removed {plug.Tag}. Undo brings it back."
                : $"Removed {plug.Tag} — {bound} graphic{(bound == 1 ? "" : "s")} now dangle; rebind them or undo.");
        };
        grid.Children.Add(Cell(4, remove));

        return new Border { BorderBrush = RowRuleBrush, BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(10, 4, 10, 4), Child = grid };
    }

    /// <summary>
    /// Wraps a CommitTextBox for one plug field. The commit callback decides whether a command ran
    /// and supplies the status line, and the box is registered in _fields so that MidEdit and
    /// refocusing can find it.
    /// </summary>
    private CommitTextBox Field(PlugId plug, string fieldId, string baseline,
        System.Func<string, CommitTextBox, (bool Committed, string StatusLine)> commit)
    {
        var box = new CommitTextBox { FieldId = fieldId, Baseline = baseline, FontSize = PanelChrome.BodyFontSize, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
        box.Committed += value =>
        {
            var (committed, statusLine) = commit(value, box);
            // The command executed inside commit has only queued the rebuild, because that runs at
            // background priority. Setting _refocus here happens before that rebuild runs.
            if (committed) _refocus = (plug, fieldId);
            Status(statusLine);
        };
        box.LostKeyboardFocus += (_, _) =>
        {
            // A rebuild was skipped while this box held edits; leaving the box is the point where
            // it can run without losing text.
            if (!_deferredWhileEditing) return;
            _deferredWhileEditing = false;
            RequestRebuild();
        };
        _fields.Add((plug, fieldId, box));
        return box;
    }

    /// <summary>
    /// Adds a plug with a suggested tag using the prefix "XC" and the default pin count. The next
    /// rebuild focuses the new row's tag box, and PlugId is read from the command after Execute has
    /// run it.
    /// </summary>
    private void AddPlug()
    {
        string tag = PlugFields.SuggestPlugTag(_document.Project, "XC");
        const int pins = PlugFields.DefaultPinCount;
        var command = new AddPlugCommand(tag, pins);
        _document.Stack.Execute(command);
        _refocus = (command.PlugId, "tag");
        Status($"Added {tag} with {PlugFields.Pins(pins)} — rename or re-spec it in place.");
    }

    /// <summary>
    /// There are five columns: fixed Tag, Gender and Pins, a star-sized Bound column, and an
    /// auto-sized column for the Delete button. The header leaves that last column empty.
    /// </summary>
    private static Grid Columns()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(TagWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(GenderWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(PinsWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        return grid;
    }

    private static Border TableHeader()
    {
        var grid = Columns();
        grid.Children.Add(Cell(0, HeaderText("Tag")));
        grid.Children.Add(Cell(1, HeaderText("Gender")));
        grid.Children.Add(Cell(2, HeaderText("Pins")));
        grid.Children.Add(Cell(3, HeaderText("Bound")));
        // The trailing margin mirrors the scrollbar gutter so the remove column lines up with the rows.
        return new Border
        {
            BorderBrush = RuleBrush, BorderThickness = new Thickness(0, 1, 0, 1),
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

    /// <summary>
    /// Sets the grid column on the element and returns it unchanged, so it can be passed straight
    /// to Children.Add.
    /// </summary>
    private static UIElement Cell(int column, UIElement content)
    {
        Grid.SetColumn(content, column);
        return content;
    }

    /// <summary>
    /// Updates this window's own status line and forwards the same text to subscribers such as the
    /// main window.
    /// </summary>
    private void Status(string message)
    {
        _status.Text = message;
        StatusChanged?.Invoke(message);
    }

    private static Brush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }
}
