using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Torlalia.App.Documents;
using Torlalia.Core.Commands.Edits;
using Torlalia.Engine.Reports;

namespace Torlalia.App.Views.Reports;

/// <summary>
/// The live device schedule — every device in the design, whether it is drawn or not, and which
/// of its declared contacts are used where on the sheets.
/// </summary>
/// <remarks>
/// <para>
/// It is read-only and rebuilt from scratch on every change, which for a panel's worth of
/// devices is microseconds and buys a guarantee: the schedule can never disagree with the
/// drawing, because it is never anything but a rendering of it.
/// </para>
///
/// <para>
/// Scrolling is preserved across a rebuild. A caption that changes pixel height re-lays-out the
/// document, so without remembering the offset the view would jump every time a value changed.
/// Saving and restoring it keeps the position under the mouse stable.
/// </para>
/// </remarks>
public sealed class DeviceScheduleWindow : Window
{
    // Slot column width holds a long-format slot label; the fixed columns are exact so the
    // header and every line share one set of tab stops.
    private const double SlotWidth = 128.0;
    private const double KindWidth = 132.0;

    private static readonly Brush RuleBrush = Frozen(Color.FromRgb(0xD0, 0xD0, 0xD0));
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(0x60, 0x64, 0x6A));
    private static readonly Brush RowRuleBrush = Frozen(Color.FromRgb(0xEE, 0xEE, 0xEE));

    private readonly AppDocument _document;
    private readonly ScrollViewer _scroller;
    private readonly TextBlock _summary = new()
    {
        Margin = new Thickness(10, 8, 10, 8),
        TextWrapping = TextWrapping.Wrap,
    };
    private readonly StackPanel _body = new();
    private readonly TextBlock _status = new()
    {
        Foreground = QuietBrush,
        Margin = new Thickness(10, 4, 10, 5),
        TextTrimming = TextTrimming.CharacterEllipsis,
    };
    private bool _rebuildQueued;

    /// <param name="document">The document whose schedule this window presents.</param>
    public DeviceScheduleWindow(AppDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        _document = document;
        Title = "Device Schedule";
        Width = 700;
        Height = 520;
        MinWidth = 460;
        MinHeight = 300;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        _scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _body,
        };

        // Placement status lives on this window because a device can be entirely off the
        // drawing — there is nowhere sensible for it to go in the main window's status bar.
        Border statusHost = new()
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = _status,
        };

        DockPanel root = new();
        DockPanel.SetDock(_summary, Dock.Top);
        DockPanel.SetDock(statusHost, Dock.Bottom);
        Border header = TableHeader();
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(_summary);
        root.Children.Add(statusHost);
        root.Children.Add(header);
        root.Children.Add(_scroller);
        Content = root;

        // The subscription is removed on Closed; without that, the document would keep a closed
        // window alive and keep rebuilding it.
        _document.Changes.Changed += OnDocumentChanged;
        Closed += (_, _) => _document.Changes.Changed -= OnDocumentChanged;

        Rebuild();
        Status("Read-only — this schedule follows the drawing as you edit it.");
    }

    /// <summary>Reports a line of status text to whoever owns the main window.</summary>
    public event Action<string>? StatusChanged;

    /// <inheritdoc />
    protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
    {
        // Base handling runs first, so a handler that marks Escape handled keeps the window open.
        base.OnPreviewKeyDown(e);

        // This window has no text boxes, so Esc closing it never interrupts an entry.
        if (!e.Handled && e.Key == System.Windows.Input.Key.Escape)
        {
            e.Handled = true;
            Close();
        }
    }

    private void OnDocumentChanged(Core.Events.DocumentChange change)
    {
        // Every kind, including Content: a sheet reorder changes which page number an empty
        // binding would land on, and a property edit changes which sheet a device is named for.
        RequestRebuild();
    }

    /// <summary>
    /// Coalesces a storm of changes into one rebuild.
    /// </summary>
    /// <remarks>
    /// Rebuilding per change would be wasteful rather than wrong: this is a pure function of the
    /// document, so the last one in a batch repaints everything anyway.
    /// </remarks>
    private void RequestRebuild()
    {
        // While a rebuild is already queued, further changes add nothing, because the queued
        // rebuild reads the document as it is when it runs and so sees them all.
        if (_rebuildQueued)
        {
            return;
        }

        _rebuildQueued = true;
        // Background priority lets the dispatcher finish its input and render work first, so one
        // batch of edits ends in a single rebuild.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            // The flag is cleared before rebuilding, so a change raised during the rebuild queues
            // a fresh pass instead of being dropped.
            _rebuildQueued = false;
            Rebuild();
            // Freshness replaces any earlier status message; only the construction-time status
            // survives until the first change.
            Freshness();
        });
    }

    private void Rebuild()
    {
        // The offset is captured before the children are cleared, since clearing collapses the
        // extent and can clamp the scroll position to zero.
        double offset = _scroller.VerticalOffset;
        DeviceSchedule schedule = new DeviceScheduleBuilder(_document.Project).Build();

        _body.Children.Clear();
        if (schedule.Rows.Count == 0)
        {
            // A device appears here only once it has a tag — until then there is no stable
            // name for the panel's wiring to point at, and the rule gives the reason.
            _body.Children.Add(Note(
                "No devices yet — give a symbol a tag in the properties panel and it becomes a device with a place on this schedule."));
        }
        else
        {
            foreach (DeviceScheduleRow row in schedule.Rows)
            {
                _body.Children.Add(Block(row));
            }
        }

        _summary.Inlines.Clear();
        _summary.Inlines.Add(new Run(Devices(schedule.Rows.Count)));
        _summary.Inlines.Add(new Run(", "));
        // Each row's SpareSlotCount is summed, so three devices with 2, 0 and 1 spare contacts
        // read "3 spare contacts".
        _summary.Inlines.Add(new Bold(new Run(Contacts(schedule.Rows.Sum(row => row.SpareSlotCount)))));
        _summary.Inlines.Add(new Run(" across the panel."));

        // A layout pass first makes the offset we then restore valid for the new content.
        _body.UpdateLayout();
        _scroller.ScrollToVerticalOffset(offset);
    }

    /// <summary>Builds one device's identity line and its slots.</summary>
    private UIElement Block(DeviceScheduleRow row)
    {
        StackPanel block = new() { Margin = new Thickness(0, 0, 0, 10) };
        block.Children.Add(Identity(row));

        foreach (DeviceSlotUsage slot in row.Slots)
        {
            block.Children.Add(Line(
                slot.Label,
                slot.Kind.ToString(),
                slot.IsSpare ? "SPARE" : string.Join(", ", slot.References),
                quiet: slot.IsSpare));
        }

        // When stray references exist, the "no contacts declared" line is not shown, even if the
        // slot list is also empty.
        if (row.UnslottedReferences.Count > 0)
        {
            // A terminal the device class declares no contact for — a stale binding, and
            // exactly the drift a panel audit exists to surface.
            block.Children.Add(Line(
                "(no slot)", "", string.Join(", ", row.UnslottedReferences),
                quiet: true, note: "assigned to no slot this device declares"));
        }
        else if (row.Slots.Count == 0)
        {
            block.Children.Add(Line("—", "", "no contacts declared for this device's class",
                quiet: true));
        }

        return block;
    }

    /// <summary>
    /// The device's name, the part number and entered description, and where it is drawn.
    /// </summary>
    private UIElement Identity(DeviceScheduleRow row)
    {
        TextBlock tag = new()
        {
            Text = row.Tag,
            FontWeight = FontWeights.SemiBold,
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 8, 0),
        };

        // With no description, only the class key is shown, with no trailing dash.
        string part = string.IsNullOrWhiteSpace(row.Description)
            ? row.ClassKey
            : row.ClassKey + " — " + row.Description;
        TextBlock description = new()
        {
            Text = part,
            Foreground = QuietBrush,
            FontSize = PanelChrome.BodyFontSize,
            VerticalAlignment = VerticalAlignment.Bottom,
            TextTrimming = TextTrimming.CharacterEllipsis,
            ToolTip = string.IsNullOrWhiteSpace(part) ? null : part,
        };

        TextBlock location = new()
        {
            Text = row.PageNumbers.Count > 0
                ? "Sheet" + (row.PageNumbers.Count == 1 ? string.Empty : "s") + " "
                    + string.Join(", ", row.PageNumbers)
                : "not placed",
            Foreground = QuietBrush,
            FontSize = PanelChrome.BodyFontSize,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(8, 0, 0, 0),
        };

        DockPanel identity = new();
        DockPanel.SetDock(tag, Dock.Left);
        // The remove button is docked before tag and location so it takes the far right edge, with
        // location docked just inside it.
        if (!row.IsPlaced)
        {
            // Only a device with nothing drawn can be removed from here: a placed one is shown
            // because it is wired in the drawing, and removing it would strip that wiring.
            Button remove = new()
            {
                Content = "Remove",
                FontSize = 11,
                Padding = new Thickness(8, 0, 8, 1),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Bottom,
                ToolTip = "Remove " + row.Tag
                    + " — nothing of it is drawn, so removing it only cleans this list. Undoable.",
            };
            remove.Click += (_, _) =>
            {
                // The removal goes through the document's command stack, so it can be undone, and
                // the change it raises rebuilds this schedule without the row.
                _document.Stack.Execute(new RemoveDeviceCommand(row.DeviceId));
                Status("Removed " + row.Tag + " — it had no graphics on any sheet. Undo brings it back.");
            };
            DockPanel.SetDock(remove, Dock.Right);
            identity.Children.Add(remove);
        }
        DockPanel.SetDock(location, Dock.Right);

        identity.Children.Add(tag);
        identity.Children.Add(location);
        // The description is added last, so the DockPanel gives it whatever width is left, and its
        // ellipsis trimming absorbs any shortfall.
        identity.Children.Add(description);

        return new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(10, 6, 10, 4),
            Child = identity,
        };
    }

    private static UIElement Line(string slot, string kind, string used, bool quiet, string? note = null)
    {
        Grid line = Columns();
        line.Children.Add(Cell(0, Text(slot, quiet)));
        line.Children.Add(Cell(1, Text(kind, quiet)));
        // The note goes in brackets after the references in the same cell, so it trims and shows
        // in the tooltip along with them.
        line.Children.Add(Cell(2, Text(note is null ? used : used + "  (" + note + ")", quiet)));

        return new Border
        {
            BorderBrush = RowRuleBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(10, 3, 10, 3),
            Child = line,
        };
    }

    private static Grid Columns()
    {
        Grid grid = new();
        // Body lines and the header both take their columns from this method, which keeps every
        // row on the same tab stops.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(SlotWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(KindWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        return grid;
    }

    private static Border TableHeader()
    {
        Grid header = Columns();
        header.Children.Add(Cell(0, HeaderText("Slot")));
        header.Children.Add(Cell(1, HeaderText("Kind")));
        header.Children.Add(Cell(2, HeaderText("Where used")));

        return new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 1, 0, 1),
            // Reserved space the body's vertical scrollbar is about to occupy, so the columns
            // line up when it appears.
            Padding = new Thickness(10, 4, 10 + SystemParameters.VerticalScrollBarWidth, 4),
            Child = header,
        };
    }

    private static TextBlock HeaderText(string text) => new()
    {
        Text = text,
        FontWeight = FontWeights.SemiBold,
        FontSize = 11,
    };

    private static TextBlock Text(string text, bool quiet) => new()
    {
        Text = text,
        FontSize = PanelChrome.BodyFontSize,
        Foreground = quiet ? QuietBrush : Brushes.Black,
        TextTrimming = TextTrimming.CharacterEllipsis,
        // A trimmed cell stays readable in full through its tooltip.
        ToolTip = string.IsNullOrWhiteSpace(text) ? null : text,
    };

    private static TextBlock Note(string text) => new()
    {
        Text = text,
        Foreground = QuietBrush,
        FontSize = PanelChrome.BodyFontSize,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(10, 10, 10, 8),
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

    private void Freshness()
    {
        _status.Text = $"Updated {DateTime.Now:HH:mm:ss} — follows the drawing.";
    }

    private static string Devices(int count) => count == 1 ? "1 device" : count + " devices";

    private static string Contacts(int count) => count == 1 ? "1 spare contact" : count + " spare contacts";

    /// <summary>
    /// Frozen brushes cannot be changed and can be shared across threads, which lets these static
    /// brushes back every window instance.
    /// </summary>
    private static Brush Frozen(Color colour)
    {
        SolidColorBrush brush = new(colour);
        brush.Freeze();
        return brush;
    }
}
