using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Torlalia.App.Documents;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Rendering.Sheet;

namespace Torlalia.App.Views.Revisions;

/// <summary>
/// The drawing's append-only revision history — the same record the title block's revision table
/// prints on every sheet. A code, a description, who and when: Rev A, issue for tender; Rev P1,
/// preliminary; Rev 0, approved for construction.
///
/// Revisions are a document change, so nothing writes through directly. The list is the project's
/// <see cref="ProjectMetadata.Revisions"/> and the add box runs one <c>AddRevisionCommand</c> per
/// entry, so Undo takes it off again. The REV cell reads the newest code on the sheet
/// (<see cref="Rendering.Sheet.SheetTemplates.CurrentRevision"/>).
///
/// No editing and no retracting an entry: a revision is append-only because something printed may
/// already have been issued.
/// </summary>
public sealed class RevisionsWindow : Window
{
    // Column widths shared by the header, every row and the add strip, so a drawing's revision marks
    // line up the way they do in the printed table.
    private const double RevWidth = 62;
    private const double DateWidth = 104;
    private const double ByWidth = 92;

    private readonly AppDocument _document;
    private readonly TextBlock _current = new() { Margin = new(10, 8, 10, 8), TextWrapping = TextWrapping.Wrap };
    private readonly StackPanel _rows = new();
    private readonly ScrollViewer _scroller;
    private readonly TextBox _rev = new() { Width = RevWidth, Padding = new(2, 1, 2, 1) };
    private readonly TextBox _description = new() { Padding = new(2, 1, 2, 1) };
    private readonly TextBox _by = new() { Width = ByWidth, Padding = new(2, 1, 2, 1) };
    private readonly TextBox _date = new() { Width = DateWidth, Padding = new(2, 1, 2, 1) };
    private readonly Button _add = new() { Content = " Add revision " };
    private readonly TextBlock _status = new()
    {
        Foreground = QuietBrush,
        Margin = new(10, 4, 10, 5),
        TextTrimming = TextTrimming.CharacterEllipsis,
    };

    // The values the add box currently offers for the three fields the drawing already knows about,
    // so a typed-or-kept value is told apart from one quietly replaced after a commit or an external
    // change — see Reoffer.
    private string _offeredRev = "";
    private string _offeredBy = "";
    private string _offeredDate = "";

    // Set while a deferred rebuild is waiting, so several notifications share one pass.
    private bool _rebuildQueued;

    public RevisionsWindow(AppDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        _document = document;

        Title = "Revisions";
        Width = 720;
        Height = 520;
        MinWidth = 520;
        MinHeight = 320;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // Rows newest first so the entry just added shows without scrolling.
        _scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _rows,
        };

        // Status along the bottom, the add row at its edge — the dialog's actions sit with its text.
        var footer = new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new(0, 1, 0, 0),
            Child = _status,
        };
        var header = TableHeader();
        var addStrip = AddStrip();

        DockPanel.SetDock(_current, Dock.Top);
        DockPanel.SetDock(header, Dock.Top);
        DockPanel.SetDock(footer, Dock.Bottom);
        DockPanel.SetDock(addStrip, Dock.Bottom);

        // Child order matters in a DockPanel. Top and bottom pieces are docked in sequence, with
        // the footer outermost at the bottom, and the last child, the scroller, fills what
        // remains.
        Content = new DockPanel
        {
            Children = { _current, header, footer, addStrip, _scroller },
        };

        _document.Changes.Changed += OnDocumentChanged;
        // Unsubscribe on close so the document's change event does not keep a closed window alive
        // or keep rebuilding it.
        Closed += (_, _) => _document.Changes.Changed -= OnDocumentChanged;

        Rebuild();
        Status("Revisions are append-only — add one when the drawing is issued.");
    }

    // ------------------------------------------------------------------ view

    /// <summary>Raised with every message the window puts in its own status line.</summary>
    public event Action<string>? StatusChanged;

    private UIElement AddStrip()
    {
        var grid = new Grid { Margin = new(10, 8, 10, 8) };
        grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });                  // Rev
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) }); // description
        grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });                  // By
        grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });                  // Date
        grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });                  // Add
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });

        Field(grid, 0, "Rev", _rev, "Revision");
        Field(grid, 1, "Description", _description, "Revision description");
        Field(grid, 2, "By", _by, "Revision by");
        Field(grid, 3, "Date", _date, "Revision date");

        _add.Margin = new Thickness(8, 0, 0, 0);
        _add.Click += (_, _) => Commit();
        Grid.SetColumn(_add, 4);
        Grid.SetRow(_add, 1);
        grid.Children.Add(_add);

        // Enter commits wherever focus is in the row.
        foreach (var box in new[] { _rev, _description, _by, _date })
        {
            // Enter is handled on each box rather than through a default button, and marked
            // handled so it goes no further.
            box.KeyDown += (_, e) =>
            {
                if (e.Key != Key.Return)
                {
                    return;
                }

                Commit();
                e.Handled = true;
            };
        }

        var guidance = PanelChrome.Note(
            "Append-only: a revision records that the drawing was issued, so entries cannot be edited "
            + "or removed. Undo (Ctrl+Z in the main window) takes back one just added.");
        guidance.Margin = new Thickness(10, 0, 10, 8);

        return new StackPanel
        {
            Children =
            {
                new Border { BorderBrush = RuleBrush, BorderThickness = new(0, 1, 0, 0) },
                grid,
                guidance,
            },
        };
    }

    private static void Field(Grid grid, int column, string label, TextBox box, string automationName)
    {
        var heading = new TextBlock
        {
            Text = label,
            FontSize = PanelChrome.BodyFontSize,
            Foreground = QuietBrush,
            Margin = new Thickness(column == 0 ? 0 : 8, 0, 0, 2),
        };
        Grid.SetColumn(heading, column);
        Grid.SetRow(heading, 0);
        grid.Children.Add(heading);

        // The first column gets no left gap, so the strip starts flush with its margin.
        box.Margin = new Thickness(column == 0 ? 0 : 8, 0, 0, 0);
        AutomationProperties.SetName(box, automationName);
        Grid.SetColumn(box, column);
        Grid.SetRow(box, 1);
        grid.Children.Add(box);
    }

    private static Grid Columns()
    {
        var grid = new Grid();
        // Header and rows share this column order: Rev, Description, Date, By. The add strip
        // builds its own Auto-width columns and does not use this grid.
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(RevWidth) });
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(DateWidth) });
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(ByWidth) });
        return grid;
    }

    private static Border TableHeader()
    {
        var grid = Columns();
        grid.Children.Add(Cell(0, HeaderText("Rev")));
        grid.Children.Add(Cell(1, HeaderText("Description")));
        grid.Children.Add(Cell(2, HeaderText("Date")));
        grid.Children.Add(Cell(3, HeaderText("By")));

        return new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new(0, 1, 0, 1),
            Padding = new(10, 4, 10 + SystemParameters.VerticalScrollBarWidth, 4),
            Child = grid,
        };
    }

    // ------------------------------------------------------------------ build

    private void OnDocumentChanged(DocumentChange change)
    {
        // A revision arrives as a MetadataChanged; nothing else needs reacting to.
        if (change is MetadataChanged)
        {
            RequestRebuild();
        }
    }

    /// <summary>
    /// Rebuild at the next idle instead of inside the change notification, so every rebuild sees
    /// settled document state and several notifications share one pass.
    /// </summary>
    private void RequestRebuild()
    {
        if (_rebuildQueued)
        {
            return;
        }

        _rebuildQueued = true;
        // Background priority runs after pending input and layout, which lets the command that
        // raised the change finish first.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            // Clear the flag before rebuilding, not after. A change raised while Rebuild runs then
            // queues a fresh pass instead of being dropped.
            _rebuildQueued = false;
            Rebuild();
        });
    }

    private void Rebuild()
    {
        // Read the offset before the rows are cleared. Clearing collapses the scroll extent, and
        // once that happens the old position can no longer be read back.
        var offset = _scroller.VerticalOffset;
        var metadata = _document.Project.Metadata;
        var history = metadata.Revisions;

        _rows.Children.Clear();
        // Walk backwards so the newest entry comes first. The last entry in the list is the
        // current revision and is drawn bold.
        for (var index = history.Count - 1; index >= 0; index--)
        {
            _rows.Children.Add(Row(history[index], current: index == history.Count - 1));
        }

        if (history.Count == 0)
        {
            _rows.Children.Add(Note("No revisions yet. The title block prints a dash until the first one is added."));
        }

        // The current code comes from SheetTemplates, the same call the REV cell uses, so the
        // dialog and the printed sheets agree.
        _current.Text = history.Count == 0
            ? "Not revised. Every sheet's title block prints “-” in its REV cell."
            : $"Current revision {SheetTemplates.CurrentRevision(metadata)} — printed in the REV cell of "
              + $"every sheet. {PrintedHistory(history.Count)}";

        Offer(history);

        // Re-applying the saved offset after layout keeps the list where the person was reading it.
        _rows.UpdateLayout();
        _scroller.ScrollToVerticalOffset(offset);
    }

    private string PrintedHistory(int count)
    {
        // The printing window is the smallest revision table among the sheets' templates.
        var printed = _document.Project.Pages
            .Select(page => SheetTemplates.For(page).RevisionTable.MaxRows)
            .DefaultIfEmpty(count)
            .Min();
        // For example, a count of 7 against a smallest table of 5 gives "the newest 5".
        return count > printed
            ? $"Each sheet lists the newest {printed} above its title block and counts the rest."
            : "The history below is listed above the title block on every sheet.";
    }

    private void Offer(IReadOnlyList<RevisionEntry> history)
    {
        var nextRev = RevisionSuggestion.Next(history);
        var designer = _document.Project.Metadata.Designer;
        var today = Format(DateOnly.FromDateTime(DateTime.Today));

        // Replace a value still showing what this window last offered; anything else — a typed one —
        // stays.
        Reoffer(_rev, ref _offeredRev, nextRev);
        Reoffer(_by, ref _offeredBy, designer);
        Reoffer(_date, ref _offeredDate, today);
    }

    private static void Reoffer(TextBox box, ref string offered, string value)
    {
        // An ordinal match means the box still shows exactly what was last offered, so it is
        // replaced. Anything the person typed stays. On the first pass both strings are empty, so
        // all three fields are filled. For example, if "B" was offered and left alone, adding B
        // makes the box show the next suggestion. If "C" was typed instead, "C" is kept.
        if (string.Equals(box.Text, offered, StringComparison.Ordinal))
        {
            box.Text = value;
        }
        // Record the new offer even when the box kept a typed value. The next rebuild compares
        // against this value.
        offered = value;
    }

    private static UIElement Row(RevisionEntry entry, bool current)
    {
        var grid = Columns();
        grid.Children.Add(Cell(0, Text(entry.Rev, current)));
        grid.Children.Add(Cell(1, Text(entry.Description, current)));
        grid.Children.Add(Cell(2, Text(Format(entry.Date), current)));
        grid.Children.Add(Cell(3, Text(entry.By, current)));

        return new Border
        {
            BorderBrush = RowRuleBrush,
            BorderThickness = new(0, 0, 0, 1),
            Padding = new(10, 4, 10, 4),
            Child = grid,
        };
    }

    /// <summary>Validates the add row, appends the revision as one undoable command and clears the
    /// description.</summary>
    private void Commit()
    {
        var rev = _rev.Text.Trim();
        // The code is trimmed before the check, so a code of only spaces counts as empty and is
        // refused.
        if (rev.Length == 0)
        {
            Status("A revision needs a code — A, B, 0, P1: whatever the drawing office issues under.");
            _rev.Focus();
            return;
        }

        var text = _date.Text.Trim();
        // An unparseable date stops the commit and focuses the date box. Nothing reaches the
        // command stack.
        if (Parse(text) is not { } date)
        {
            Status($"'{text}' is not a date — type it as {Format(DateOnly.FromDateTime(DateTime.Today))}.");
            _date.Focus();
            return;
        }

        var entry = new RevisionEntry(rev, _description.Text.Trim(), date, _by.Text.Trim());
        try
        {
            // Executing through the stack makes the entry a single undoable step. The list is
            // never written to directly.
            _document.Stack.Execute(new AddRevisionCommand(entry));
        }
        catch (ArgumentException exception)
        {
            Status($"Could not add revision {rev}: {exception.Message}");
            return;
        }

        // Only the description is cleared. Rev, By and Date are left for Offer, which swaps each
        // one only if it still holds the value this window offered.
        _description.Text = "";
        // Rebuild now rather than waiting for the queued pass. The new row and the next suggested
        // code then show at once. The deferred rebuild still runs later and redraws the same
        // state.
        Rebuild();
        _rev.Focus();
        Status($"Added revision {rev} — every sheet's title block now prints {rev}.");
    }

    private static string Format(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    private static DateOnly? Parse(string text)
    {
        var trimmed = text.Trim();
        // The invariant yyyy-MM-dd form is tried first, because that is the form the window writes
        // and offers. Only when it fails is the current culture's format tried, so an ambiguous
        // day-month order is read the local way.
        if (DateOnly.TryParseExact(trimmed, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var invariant))
        {
            return invariant;
        }

        return DateOnly.TryParse(trimmed, CultureInfo.CurrentCulture, DateTimeStyles.None,
            out var local)
            ? local
            : null;
    }

    private static TextBlock HeaderText(string text) => new()
    {
        Text = text,
        FontWeight = FontWeights.SemiBold,
        FontSize = 11.0,
    };

    private static TextBlock Text(string text, bool current) => new()
    {
        Text = text,
        FontSize = PanelChrome.BodyFontSize,
        FontWeight = current ? FontWeights.SemiBold : FontWeights.Normal,
        TextTrimming = TextTrimming.CharacterEllipsis,
        ToolTip = string.IsNullOrWhiteSpace(text) ? null : text,
    };

    private static TextBlock Note(string text) => new()
    {
        Text = text,
        Foreground = QuietBrush,
        FontSize = PanelChrome.BodyFontSize,
        TextWrapping = TextWrapping.Wrap,
        Margin = new(10, 10, 10, 8),
    };

    private static UIElement Cell(int column, UIElement content)
    {
        Grid.SetColumn(content, column);
        return content;
    }

    private void Status(string message)
    {
        _status.Text = message;
        StatusChanged?.Invoke(message);
    }

    /// <summary>
    /// Frozen brushes cannot change and can be shared by every row and across threads, so one
    /// static instance of each is enough.
    /// </summary>
    private static Brush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }

    // Rule, quiet text and table hairlines.
    private static readonly Brush RuleBrush = Frozen(Color.FromRgb(0xD0, 0xD0, 0xD0));
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(0x60, 0x64, 0x6A));
    private static readonly Brush RowRuleBrush = Frozen(Color.FromRgb(0xEE, 0xEE, 0xEE));
}
