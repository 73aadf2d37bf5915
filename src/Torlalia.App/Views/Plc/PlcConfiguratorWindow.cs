namespace Torlalia.App.Views.Plc;

using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Plc;

/// <summary>The I/O configurator: device list, module table, tag,
/// address patterns, re-apply and the rack overview.</summary>
/// <remarks>
/// <para>Every write goes through <see cref="AppDocument.Stack" /> — this
/// window shares the project's undo history, so a configurator edit
/// and an inspector edit interleave on one Ctrl+Z list. The window is
/// non-modal for the same reason: a drawing edit stays one gesture
/// away.</para>
/// <para>The address math lives in <c>Torlalia.Engine.Plc.PlcConfigurator</c>;
/// this window only shows its plans and runs them as commands.</para>
/// </remarks>
public sealed class PlcConfiguratorWindow : Window
{
    static readonly System.Windows.Media.Brush RuleBrush = Frozen(System.Windows.Media.Color.FromRgb(208, 208, 208));
    static readonly System.Windows.Media.Brush QuietBrush = Frozen(System.Windows.Media.Color.FromRgb(96, 100, 106));
    static readonly System.Windows.Media.Brush WarningBrush = Frozen(System.Windows.Media.Color.FromRgb(138, 90, 0));
    static readonly System.Windows.Media.Brush RefusalBrush = Frozen(System.Windows.Media.Color.FromRgb(176, 28, 28));

    /// <summary>The overview button's label when this device has none placed.</summary>
    public const string PlaceOverviewLabel = " Place rack overview ";

    /// <summary>What <see cref="ShowOverviewButton" /> shows once an
    /// overview is already placed: pressing it then re-embeds a changed
    /// definition and moves no copy.</summary>
    public const string UpdateOverviewLabel = " Update rack overview ";

    /// <summary>How far inside the page's drawing area the rack overview
    /// lands, on both axes.</summary>
    public const double OverviewInsetMm = 10;

    readonly AppDocument _document;
    readonly ListBox _devices;
    readonly Button _newPlc;
    readonly Button _overview;
    readonly TextBlock _moduleHeading;
    readonly StackPanel _tagRow;
    readonly CommitTextBox _tag;
    readonly PlcModuleTable _modules;
    readonly Button _addModule;
    readonly Button _build;
    readonly StackPanel _preview;
    readonly TextBlock _reapplyHeading;
    readonly StackPanel _seedRows;
    readonly List<(string Kind, CommitTextBox Box)> _seedBoxes = new();
    readonly Dictionary<string, string> _seedValues = new(StringComparer.OrdinalIgnoreCase);
    readonly StackPanel _reapplyPreview;
    readonly Button _previewReapply;
    readonly Button _applyReapply;
    readonly PlcPatternTable _patternTable;
    readonly Button _addPattern;
    readonly Button _applyPatterns;
    readonly TextBlock _status;

    DeviceId? _selected;
    bool _creating = true;
    bool _rebuildQueued;
    bool _patternsStale;
    bool _deferredWhileCaptured;

    /// <summary>Opened over <paramref name="document" />, the project the
    /// status bar is showing — the window binds one project, so its
    /// edits and the document's title can never disagree about whose
    /// file they are.</summary>
    public PlcConfiguratorWindow(AppDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        _document = document;

        Title = "PLC Configurator";
        Width = 1000;
        Height = 640;
        MinWidth = 720;
        MinHeight = 420;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        _devices = new ListBox { DisplayMemberPath = nameof(DeviceRow.Text) };
        _newPlc = new Button { Content = " New PLC ", Margin = new Thickness(0, 0, 0, 4) };
        _overview = new Button { Content = PlaceOverviewLabel };
        _moduleHeading = new TextBlock
        {
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Margin = new Thickness(8, 8, 8, 6),
        };
        _tagRow = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(8, 0, 8, 6),
        };
        _tag = new CommitTextBox
        {
            Width = 110,
            Margin = new Thickness(6, 0, 8, 0),
            FontSize = PanelChrome.BodyFontSize,
            VerticalAlignment = VerticalAlignment.Center,
        };
        _modules = new PlcModuleTable();
        _addModule = new Button { Content = " Add module " };
        _build = new Button { Content = " Create ", Margin = new Thickness(6, 0, 0, 0) };
        _preview = new StackPanel();
        _reapplyHeading = new TextBlock
        {
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Margin = new Thickness(8, 8, 8, 6),
        };
        _seedRows = new StackPanel { Margin = new Thickness(8, 0, 8, 6) };
        _reapplyPreview = new StackPanel();
        _previewReapply = new Button { Content = " Preview re-apply " };
        _applyReapply = new Button { Content = " Apply ", Margin = new Thickness(6, 0, 0, 0) };
        _patternTable = new PlcPatternTable();
        _addPattern = new Button { Content = " Add row " };
        _applyPatterns = new Button { Content = " Apply ", Margin = new Thickness(6, 0, 0, 0) };
        _status = new TextBlock
        {
            Foreground = QuietBrush,
            Margin = new Thickness(OverviewInsetMm, 4, OverviewInsetMm, 5),
            TextTrimming = TextTrimming.CharacterEllipsis,
        };

        var statusBar = new Border
        {
            Child = _status,
            BorderThickness = new Thickness(0, 1, 0, 0),
            BorderBrush = RuleBrush,
        };
        DockPanel.SetDock(statusBar, Dock.Bottom);
        var root = new DockPanel();
        root.Children.Add(statusBar);
        root.Children.Add(Body());
        Content = root;

        AutomationProperties.SetName(_tag, "Tag");
        AutomationProperties.SetName(_devices, "PLC devices");
        _devices.SelectionChanged += OnDeviceSelectionChanged;
        _newPlc.Click += (_, _) => BeginCreate();
        _overview.Click += (_, _) => PlaceOrUpdateOverview();
        _addModule.Click += (_, _) => _modules.AddModule();
        _build.Click += (_, _) => Build();
        _modules.Changed += RefreshPreview;
        _tag.TextChanged += (_, _) => RefreshPreview();
        _previewReapply.Click += (_, _) => PreviewReapply();
        _applyReapply.Click += (_, _) => ApplyReapply();
        _addPattern.Click += (_, _) => _patternTable.AddRow();
        _applyPatterns.Click += (_, _) => ApplyPatterns();
        _patternTable.Changed += () => _applyPatterns.IsEnabled = true;

        _document.Changes.Changed += OnDocumentChanged;
        Closed += (_, _) => _document.Changes.Changed -= OnDocumentChanged;

        // A rebuild arriving mid-gesture would destroy the control being
        // dragged — park it until the capture ends.
        IsMouseCaptureWithinChanged += (_, _) =>
        {
            // This runs on both gaining and losing capture. It acts only when capture has left the
            // window and a rebuild was actually deferred during the gesture.
            if (IsMouseCaptureWithin || !_deferredWhileCaptured)
            {
                return;
            }
            _deferredWhileCaptured = false;
            RequestRebuild();
        };

        // Open on the first PLC device, or straight into "new PLC" on a
        // project with none.
        _selected = PlcChannels.DevicesOf(document.Project).FirstOrDefault()?.Id;
        _creating = _selected is null;
        // Which rack slots the OPEN device already occupies: composing the
        // next module list must never offer a slot the rack already holds.
        // A new PLC has none.
        _modules.DeviceSlots =
            () => _creating || Selected() is not { } device
                ? [] : PlcChannels.OccupiedRackSlots(device);
        ShowPatterns();
        Rebuild();

        if (_creating)
        {
            _modules.AddModule();
            Status("No PLC devices yet — configure the rack, check the preview, and press Create.");
        }
        else
        {
            Status("Edits here share the main window's undo history.");
        }
    }

    /// <summary>Raised with every message the window writes — the shell
    /// relays it to its own status bar.</summary>
    public event Action<string>? StatusChanged;

    // ── Layout ─────────────────────────────────────────────────────

    UIElement Body()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250), MinWidth = 160 });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 420 });

        var left = LeftPane();
        Grid.SetColumn(left, 0);
        grid.Children.Add(left);

        var split = new GridSplitter
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            Background = RuleBrush,
        };
        Grid.SetColumn(split, 1);
        grid.Children.Add(split);

        var right = RightPane();
        Grid.SetColumn(right, 2);
        grid.Children.Add(right);

        return grid;
    }

    UIElement LeftPane()
    {
        var heading = new TextBlock
        {
            Text = "PLC DEVICES",
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Margin = new Thickness(8, 8, 8, 6),
        };
        var actions = new StackPanel { Margin = new Thickness(8, 6, 8, 8) };
        actions.Children.Add(_newPlc);
        actions.Children.Add(_overview);
        actions.Children.Add(Note("A device is a PLC once it carries a channel. Deleting one is a job for the drawing, not this window."));
        actions.Children.Add(Note("The rack overview lands at the top-left of the CURRENT page's drawing area; drag it where it belongs."));

        var dock = new DockPanel();
        DockPanel.SetDock(heading, Dock.Top);
        DockPanel.SetDock(actions, Dock.Bottom);
        dock.Children.Add(heading);
        dock.Children.Add(actions);
        dock.Children.Add(_devices);
        return dock;
    }

    UIElement RightPane()
    {
        var tabs = new TabControl { Margin = new Thickness(4, 4, 4, 0) };
        tabs.Items.Add(new TabItem { Header = "Modules", Content = ModulesTab() });
        tabs.Items.Add(new TabItem { Header = "Re-apply addresses", Content = ReapplyTab() });
        tabs.Items.Add(new TabItem { Header = "Address patterns", Content = PatternsTab() });
        return tabs;
    }

    UIElement ModulesTab()
    {
        _tagRow.Children.Add(new TextBlock
        {
            Text = "Tag",
            FontSize = PanelChrome.BodyFontSize,
            VerticalAlignment = VerticalAlignment.Center,
        });
        _tagRow.Children.Add(_tag);
        _tagRow.Children.Add(new TextBlock
        {
            Text = "A tag already in use is allowed, and flagged.",
            Foreground = QuietBrush,
            FontSize = PanelChrome.BodyFontSize,
            VerticalAlignment = VerticalAlignment.Center,
        });

        var strip = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(8, 6, 8, 8),
        };
        strip.Children.Add(_addModule);
        strip.Children.Add(_build);
        var planNote = Note("The rows above are a plan — nothing is saved until this button is pressed.");
        planNote.VerticalAlignment = VerticalAlignment.Center;
        planNote.Margin = new Thickness(OverviewInsetMm, 0, 0, 0);
        strip.Children.Add(planNote);

        var previewHeading = new TextBlock
        {
            Text = "ADDRESS PREVIEW",
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Margin = new Thickness(8, 6, 8, 4),
        };
        var preview = new DockPanel();
        DockPanel.SetDock(previewHeading, Dock.Top);
        preview.Children.Add(previewHeading);
        preview.Children.Add(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _preview,
        });

        // The module table scrolls its own rows; the preview is plain text
        // inside a ScrollViewer. Each pane keeps a minimum height in its
        // own grid row, so a short window cannot starve the preview the
        // operator is meant to read before pressing Create.
        var panes = new Grid();
        panes.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(3, GridUnitType.Star),
            MinHeight = 80,
        });
        panes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4) });
        panes.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(2, GridUnitType.Star),
            MinHeight = 70,
        });
        Grid.SetRow(_modules, 0);
        panes.Children.Add(_modules);
        var splitter = new GridSplitter
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            ResizeDirection = GridResizeDirection.Rows,
            Background = RuleBrush,
        };
        Grid.SetRow(splitter, 1);
        panes.Children.Add(splitter);
        Grid.SetRow(preview, 2);
        panes.Children.Add(preview);

        var dock = new DockPanel();
        DockPanel.SetDock(_moduleHeading, Dock.Top);
        DockPanel.SetDock(_tagRow, Dock.Top);
        DockPanel.SetDock(strip, Dock.Bottom);
        dock.Children.Add(_moduleHeading);
        dock.Children.Add(_tagRow);
        dock.Children.Add(strip);
        dock.Children.Add(panes);
        return dock;
    }

    UIElement ReapplyTab()
    {
        var explanation = Note(
            "Recomputes every generated address on this device from the pattern " +
            "table AS IT STANDS NOW. The start number seeds {n} for one kind — " +
            "Siemens analogue words start at 64. Channels the generator never " +
            "claimed, and kinds the table no longer defines, are listed as " +
            "skipped and left exactly as they are.");
        explanation.Margin = new Thickness(8, 0, 8, 6);
        var caution = new TextBlock
        {
            Text =
                "Re-apply counts {n} by each kind's step in the pattern table. A module " +
                "configured with a step of its own is not recorded anywhere, so its " +
                "addresses are re-counted by the table — read the preview before " +
                "applying to one.",
            Foreground = WarningBrush,
            FontSize = PanelChrome.BodyFontSize,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(8, 0, 8, 6),
        };
        var actions = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(8, 6, 8, 8),
        };
        actions.Children.Add(_previewReapply);
        actions.Children.Add(_applyReapply);

        var dock = new DockPanel();
        DockPanel.SetDock(_reapplyHeading, Dock.Top);
        DockPanel.SetDock(explanation, Dock.Top);
        DockPanel.SetDock(caution, Dock.Top);
        DockPanel.SetDock(_seedRows, Dock.Top);
        DockPanel.SetDock(actions, Dock.Bottom);
        dock.Children.Add(_reapplyHeading);
        dock.Children.Add(explanation);
        dock.Children.Add(caution);
        dock.Children.Add(_seedRows);
        dock.Children.Add(actions);
        dock.Children.Add(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _reapplyPreview,
        });
        return dock;
    }

    UIElement PatternsTab()
    {
        var heading = new TextBlock
        {
            Text = "PROJECT ADDRESS PATTERNS",
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Margin = new Thickness(8, 8, 8, 6),
        };
        var caution = new TextBlock
        {
            Text =
                "Changing a pattern rewrites NO existing address. A channel's " +
                "address lives in the PLC program whether or not anything is " +
                "drawn, so nothing moves until you run Re-apply addresses on " +
                "each device.",
            Foreground = WarningBrush,
            FontSize = PanelChrome.BodyFontSize,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(8, 0, 8, 6),
        };
        var help = Note(
            "{slot} is the rack slot, {ch} the channel index within the " +
            "module, {n} the running number. Case is exact and everything " +
            "else in the string is literal text.");
        help.Margin = new Thickness(8, 0, 8, 6);
        var actions = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(8, 6, 8, 8),
        };
        actions.Children.Add(_addPattern);
        actions.Children.Add(_applyPatterns);

        var dock = new DockPanel();
        DockPanel.SetDock(heading, Dock.Top);
        DockPanel.SetDock(caution, Dock.Top);
        DockPanel.SetDock(help, Dock.Top);
        DockPanel.SetDock(actions, Dock.Bottom);
        dock.Children.Add(heading);
        dock.Children.Add(caution);
        dock.Children.Add(help);
        dock.Children.Add(actions);
        dock.Children.Add(_patternTable);
        return dock;
    }

    // ── Rebuilding from the document ──────────────────────────────

    void OnDocumentChanged(DocumentChange change)
    {
        // A pattern edit marks the pattern table stale, but it does not reload the table
        // immediately. That reload happens in Rebuild, and the SettingsChanged branch below always
        // requests one.
        if (change is SettingsChanged { Aspect: "plc-address-patterns" })
        {
            _patternsStale = true;
        }
        // What this window reads off the document: device rows, tags,
        // channel counts, module summaries, and whether an overview is
        // already placed — all of it moves with devices, settings and
        // placed elements.
        if (change is DeviceAdded or DeviceModified or DeviceRemoved or SettingsChanged
            or ElementAdded or ElementModified or ElementRemoved)
        {
            RequestRebuild();
        }
    }

    /// <summary>Collapses a burst of mutations into one rebuild queued at
    /// background dispatcher priority.</summary>
    void RequestRebuild()
    {
        // A burst of document changes, such as one transaction executing several commands, queues
        // only one rebuild. The flag is cleared inside the queued callback, before Rebuild runs,
        // so a change raised during that rebuild queues another rather than being lost.
        if (_rebuildQueued)
        {
            return;
        }
        _rebuildQueued = true;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            _rebuildQueued = false;
            Rebuild();
        });
    }

    void Rebuild()
    {
        // Rebuilding clears the list under the pointer.
        if (IsMouseCaptureWithin)
        {
            _deferredWhileCaptured = true;
            return;
        }
        // The pattern table and the module-kind list are reloaded only after a pattern change.
        // Reloading them on every rebuild would throw away unsaved edits in the pattern table
        // whenever an unrelated device or element changed.
        if (_patternsStale)
        {
            _patternsStale = false;
            ShowPatterns();
        }

        IReadOnlyList<Device> devices = PlcChannels.DevicesOf(_document.Project);
        // A device deleted out from under the selection: point at nothing
        // rather than leaving the build pane acting on a ghost.
        if (_selected is DeviceId wanted
            && devices.All(device => device.Id != wanted))
        {
            _selected = null;
            _creating = true;
        }

        // The handler is detached while the list is refilled. Otherwise clearing the items and
        // re-selecting the remembered device would raise SelectionChanged, and the handler would
        // reset _creating and run ShowMode a second time in the middle of the rebuild.
        _devices.SelectionChanged -= OnDeviceSelectionChanged;
        _devices.Items.Clear();
        foreach (Device device in devices)
        {
            var channels = PlcChannels.ChannelsOf(device);
            var modules = PlcChannels.ModuleSummary(device);
            var text = modules.Length == 0
                ? $"{device.Tag} — {Channels(channels.Count)}"
                : $"{device.Tag} — {Channels(channels.Count)} · {modules}";
            _devices.Items.Add(new DeviceRow(device.Id, text));
            // The selection is restored by id rather than by index, so the same device stays
            // selected even after another device is inserted above it.
            if (device.Id == _selected)
            {
                _devices.SelectedIndex = _devices.Items.Count - 1;
            }
        }
        _devices.SelectionChanged += OnDeviceSelectionChanged;

        ShowMode();
        ShowReapplyPane();
    }

    void OnDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_devices.SelectedItem is not DeviceRow row)
        {
            return;
        }
        _selected = row.Id;
        _creating = false;
        ShowMode();
        ShowReapplyPane();
    }

    void BeginCreate()
    {
        _creating = true;
        _selected = null;
        // The handler is detached while the selection is cleared. Otherwise the change would fire
        // OnDeviceSelectionChanged, which returns when nothing is selected, but this keeps the
        // create state from ever passing through that handler.
        _devices.SelectionChanged -= OnDeviceSelectionChanged;
        _devices.SelectedIndex = -1;
        _devices.SelectionChanged += OnDeviceSelectionChanged;
        _modules.Clear();
        _modules.AddModule();
        // A fresh tag from the document's own tag service.
        _tag.Baseline = SuggestTag();
        ShowMode();
        ShowReapplyPane();
        _tag.Focus();
        _tag.SelectAll();
        Status("Configuring a new PLC device as " + _tag.Text + ".");
    }

    string SuggestTag() => _document.Tags.NextTag(PlcChannels.ClassKey);

    /// <summary>Swaps the module table between CREATE and EXTEND: in
    /// CREATE the heading is the tag field and Build says Create; once a
    /// device is selected the same table adds MORE I/O to it — no tag,
    /// "ADD I/O TO A1", Build says "Add to A1".</summary>
    void ShowMode()
    {
        var selected = Selected();
        if (_creating)
        {
            _moduleHeading.Text = "NEW PLC DEVICE";
            _tagRow.Visibility = Visibility.Visible;
            // A blank tag box in CREATE mode is refilled with a fresh suggestion, for example
            // after a rebuild following Create. A tag the operator has already typed is left as it
            // is.
            if (string.IsNullOrWhiteSpace(_tag.Text))
            {
                _tag.Baseline = SuggestTag();
            }
        }
        else
        {
            _moduleHeading.Text = selected is null
                ? "NO DEVICE SELECTED"
                : ("ADD I/O TO " + selected.Tag).ToUpperInvariant();
            _tagRow.Visibility = Visibility.Collapsed;
        }
        ShowOverviewButton(selected);
        RefreshPreview();
    }

    /// <summary>Recomputes the preview AND what Build will do with it —
    /// a refusal must disable the button, not wait for a press.</summary>
    void RefreshPreview()
    {
        _preview.Children.Clear();
        var selected = Selected();
        if (!_creating && selected is null)
        {
            _preview.Children.Add(Line("Select a PLC device on the left, or press New PLC.", QuietBrush));
            _build.Content = " Create ";
            _build.IsEnabled = false;
            return;
        }

        PlcModuleTableRead read = _modules.Read();
        if (read.Problem is { } problem)
        {
            _preview.Children.Add(Line(problem, RefusalBrush));
            _build.IsEnabled = false;
            return;
        }

        var tag = _tag.Text.Trim();
        if (_creating && tag.Length == 0)
        {
            _preview.Children.Add(Line("Type a tag for the new PLC device, e.g. A1.", RefusalBrush));
            _build.Content = " Create ";
            _build.IsEnabled = false;
            return;
        }

        var configurator = new PlcConfigurator(_document.Project);
        IReadOnlyList<FunctionSlot> slots;
        IReadOnlyList<string> warnings;
        string? refusal;
        if (_creating)
        {
            var plan = configurator.PlanCreate(tag, PlcChannels.ClassKey, read.Modules);
            slots = plan.Slots;
            warnings = plan.Warnings;
            refusal = plan.Refusal;
            _build.Content = " Create " + tag + " ";
        }
        else
        {
            // This branch is reached only with a selected device, because the guard at the top
            // returns when the window is not creating and nothing is selected.
            var plan = configurator.PlanExtend(selected!, read.Modules);
            slots = plan.Slots;
            warnings = plan.Warnings;
            refusal = plan.Refusal;
            _build.Content = " Add to " + selected!.Tag + " ";
        }

        if (refusal is not null)
        {
            _preview.Children.Add(Line(refusal, RefusalBrush));
            _build.IsEnabled = false;
            return;
        }

        foreach (var line in ModuleLines(slots))
        {
            _preview.Children.Add(Line(line, System.Windows.Media.Brushes.Black));
        }

        _preview.Children.Add(Line(
            slots.Count > 0
                ? Channels(slots.Count) + " in all."
                : _creating
                    ? "No modules yet — Create still makes the device, with no channels."
                    : "No modules yet — Add module, and this shows what they would add.",
            QuietBrush));
        foreach (var warning in warnings)
        {
            _preview.Children.Add(Line(warning, WarningBrush));
        }

        // Creating with no modules still makes a channel-less device. Extending with no new slots
        // would add nothing, so the button stays disabled.
        _build.IsEnabled = _creating || slots.Count > 0;
    }

    /// <summary>One summary line per module — its kind and, where the
    /// channel id carries one, its rack slot — collapsing its channels
    /// into a first … last range with a count instead of one row per
    /// channel. Slots come from the generator's "slot:index" ids, so a
    /// renamed channel does not change where it is counted.</summary>
    static IEnumerable<string> ModuleLines(IReadOnlyList<FunctionSlot> slots)
    {
        var order = new List<string>();
        var first = new Dictionary<string, string>(StringComparer.Ordinal);
        var last = new Dictionary<string, string>(StringComparer.Ordinal);
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);

        foreach (var slot in slots)
        {
            var kind = string.IsNullOrWhiteSpace(slot.PlcKind) ? "channel" : slot.PlcKind;
            // Slots whose ids are not in "slot:index" form are grouped by kind alone. Two such
            // slots of the same kind therefore share one summary line.
            var head = PlcChannelId.TryParse(slot.Id, out int rackSlot, out int _)
                ? $"{kind} slot {rackSlot}"
                : kind;
            // The first occurrence fixes where a group appears in the output and what its first
            // label is. Later channels only move the last label and raise the count. For example,
            // channels labelled I0.0 … I0.7 in one slot give "DI slot 0: I0.0 … I0.7    (8
            // channels)".
            if (!counts.ContainsKey(head))
            {
                order.Add(head);
                first[head] = slot.Label;
            }
            last[head] = slot.Label;
            counts[head] = counts.GetValueOrDefault(head) + 1;
        }

        foreach (var head in order)
        {
            // A one-channel group shows only its label, so no "X … X" range appears.
            yield return counts[head] == 1
                ? head + ": " + first[head]
                : $"{head}: {first[head]} … {last[head]}    ({Channels(counts[head])})";
        }
    }

    /// <summary>
    /// Build plans the work again instead of reusing the preview, so it acts on the document as it
    /// is now. An invalid or empty plan returns silently, because RefreshPreview has already shown
    /// the reason and disabled the button.
    /// </summary>
    void Build()
    {
        PlcModuleTableRead read = _modules.Read();
        if (read.Problem is not null)
        {
            return;
        }

        var configurator = new PlcConfigurator(_document.Project);
        if (_creating)
        {
            PlcCreatePlan plan = configurator.PlanCreate(_tag.Text.Trim(), PlcChannels.ClassKey, read.Modules);
            if (!plan.IsValid)
            {
                return;
            }
            var add = new AddDeviceCommand(plan.Tag, plan.ClassKey, plan.Slots);
            if (!RunOne("Create " + plan.Tag, add))
            {
                return;
            }
            // The new device's id is read back from the command after it runs. Rebuild can then
            // select it and switch the pane to EXTEND mode for that device.
            _selected = add.DeviceId;
            _creating = false;
            _modules.Clear();
            Rebuild();
            Status(
                "Created " + plan.Tag + " with " + Channels(plan.ChannelCount) + ". " +
                "Place PLC point symbols and bind them from the properties panel.");
            return;
        }

        var device = Selected();
        if (device is null)
        {
            return;
        }
        PlcExtendPlan extend = configurator.PlanExtend(device, read.Modules);
        if (!extend.IsValid || extend.IsEmpty)
        {
            return;
        }
        // One AddDeviceSlotCommand per new slot, under one undo label:
        // Ctrl+Z removes the whole batch.
        if (!Run("Add I/O to " + device.Tag, stack =>
            {
                foreach (FunctionSlot slot in extend.Slots)
                {
                    stack.Execute(new AddDeviceSlotCommand(extend.DeviceId, slot));
                }
            }))
        {
            return;
        }
        _modules.Clear();
        Rebuild();
        Status("Added " + Channels(extend.ChannelCount) + " to " + device.Tag + ".");
    }

    /// <summary>Enable and word the rack-overview button for the build
    /// pane's current selection. Kept separate from the preview because
    /// placing the overview never waits on the channel table — it lights
    /// up as soon as a device is selected.</summary>
    void ShowOverviewButton(Device? device)
    {
        _overview.IsEnabled = device is not null;
        _overview.Content = device is not null
            && PlacedOverview(device.Id) is not null
                ? UpdateOverviewLabel
                : PlaceOverviewLabel;
    }

    /// <summary>Find an existing overview graphic for a device, detected
    /// by its symbol definition (<see cref="PlcOverviewDefinition.IsOverview" />),
    /// never by position. The first match in document order stands.</summary>
    SymbolInstance? PlacedOverview(DeviceId deviceId)
        => _document.Project.InstancesOf(deviceId)
            .Select(placed => placed.Instance)
            .FirstOrDefault(instance => PlcOverviewDefinition.IsOverview(instance.SymbolDefId));

    /// <summary>One button, two readings — the operator never chooses
    /// between "place" and "update": with no overview placed it places a
    /// fresh one, otherwise it brings the placed one's definition up to
    /// date.</summary>
    void PlaceOrUpdateOverview()
    {
        var selected = Selected();
        if (selected is null)
        {
            return;
        }
        if (PlacedOverview(selected.Id) is null)
        {
            PlaceOverview(selected);
            return;
        }

        UpdateOverview(selected);
    }

    /// <summary>Pressing while an overview is already placed: re-embeds a
    /// missing definition, reports an up-to-date one, or updates the
    /// embedded definition so every placed copy re-draws itself.</summary>
    void UpdateOverview(Device device)
    {
        // The definition is built fresh from the device as it is now. Its Version is compared with
        // the embedded copy to decide between re-embedding, reporting "current" and updating.
        SymbolDefinition overviewDefinition =
            PlcOverviewDefinition.For(_document.Project, device);
        // Embed-missing first: a project carrying the graphic without
        // its definition must re-embed it, since there is nothing to
        // compare versions against.
        if (!_document.Project.EmbeddedSymbols.TryGetValue(
                overviewDefinition.Id, out SymbolDefinition? embedded))
        {
            if (!RunOne(
                    "Embed " + device.Tag + " rack overview",
                    new EmbedSymbolCommand(overviewDefinition)))
            {
                return;
            }
            Rebuild();
            Status(
                "Re-embedded " + device.Tag + "'s rack overview at version " +
                overviewDefinition.Version + " — the project was carrying the " +
                "graphic without its definition.");
            return;
        }
        // When the versions are equal, no command is run, so pressing the button again adds no
        // empty undo step.
        if (embedded.Version == overviewDefinition.Version)
        {
            Status(
                device.Tag + "'s rack overview is current — " +
                Channels(overviewDefinition.Pins.Count) + " at version " +
                overviewDefinition.Version + ", nothing to update.");
            return;
        }
        if (!RunOne(
                "Update " + device.Tag + " rack overview",
                new UpdateEmbeddedSymbolCommand(overviewDefinition)))
        {
            return;
        }
        // Only the embedded definition is replaced here; no placed instance is moved. This does
        // not call Rebuild, because the ElementModified or SettingsChanged notification requests a
        // rebuild if the document raises one.
        Status(
            "Updated " + device.Tag + "'s rack overview from version " + embedded.Version +
            " to " + overviewDefinition.Version + " — " +
            Channels(overviewDefinition.Pins.Count) + ", " +
            Mm(overviewDefinition.Bounds.Width) + " wide. " +
            "Every placed copy re-draws itself.");
    }

    /// <summary>Embed-or-update ride the placement transaction, so the
    /// define-then-place sequence undoes as one step and an up-to-date
    /// definition stages no definition command at all.</summary>
    void EmbedOrUpdate(CommandStack stack, SymbolDefinition definition)
    {
        if (!_document.Project.EmbeddedSymbols.TryGetValue(
                definition.Id, out SymbolDefinition? embedded))
        {
            stack.Execute(new EmbedSymbolCommand(definition));
            return;
        }
        // A definition that is already current stages nothing, so the placement undo step contains
        // only the placement and its assignment.
        if (embedded.Version != definition.Version)
        {
            stack.Execute(new UpdateEmbeddedSymbolCommand(definition));
        }
    }

    /// <summary>Where the overview graphic lands: the current page's
    /// drawing area, inset by <see cref="OverviewInsetMm" /> on each
    /// axis. A graphic wider than the drawing area is refused, and the
    /// status line says which page size would fit it.</summary>
    void PlaceOverview(Device device)
    {
        SymbolDefinition definition =
            PlcOverviewDefinition.For(_document.Project, device);
        var page = _document.CurrentPage;
        Rect2D area = SheetLayout.DrawingArea(page);

        Rect2D bounds = definition.Bounds;
        // Only the width is checked against the drawing area. A graphic taller than the area is
        // still placed.
        if (bounds.Width > area.Width)
        {
            Status(TooWide(device, definition, page, area), WarningBrush);
            return;
        }

        // The overview is placed at a fixed inset from the drawing area's origin and never at a
        // free spot. Two presses on different devices can therefore overlap, which is why the note
        // asks the operator to drag it.
        var at = new Point2D(area.X + OverviewInsetMm, area.Y + OverviewInsetMm);
        var label = "Place " + device.Tag + " rack overview";
        // One transaction, and the definition lands FIRST: an instance
        // whose definition is not embedded yet would be a dangling
        // reference.
        if (!Run(label, stack =>
            {
                EmbedOrUpdate(stack, definition);
                var placement = new AddSymbolCommand(
                    page.Id, definition.Id, Placement.AtPoint(at), label);
                stack.Execute(placement);
                // The assignment uses the ElementId of the placement command that has just
                // executed. That is why it must come after the placement inside the same
                // transaction.
                stack.Execute(new AssignInstanceToDeviceCommand(placement.ElementId, device.Id, null));
            }))
        {
            return;
        }
        Rebuild();
        Status(
            "Placed " + device.Tag + "'s rack overview on page " + page.Number +
            " — " + Channels(definition.Pins.Count) + ", " + Mm(bounds.Width) +
            " wide. Drag it where it belongs; the whole placement is one undo step.");
    }

    /// <summary>The refusal for an overview wider than the page: the
    /// measurement, then the narrowest standard page size and
    /// orientation that would fit it, or the advice to split the rack
    /// when none does.</summary>
    static string TooWide(
        Device device, SymbolDefinition definition, Torlalia.Core.Documents.Page page, Rect2D area)
    {
        var sheet = SheetLayout.Sheet(page);
        // The furniture is the sheet width minus the drawing-area width, and the same amount is
        // assumed to be lost on every other size. For example, a 420 mm sheet with a 390 mm area
        // gives 30 mm, so a 297 mm-wide candidate offers 267 mm.
        var furnitureMm = sheet.Width - area.Width;

        // Every standard size and orientation, less the same border and
        // title-block furniture this page loses.
        string? fittingSize = Enum.GetValues<PageSize>()
            .SelectMany(size => Enum.GetValues<PageOrientation>(),
                (size, orientation) => (size, orientation))
            .Select(sized =>
            {
                (double width, double _) = sized.size.Dimensions(sized.orientation);
                return (sized, width: width - furnitureMm);
            })
            .Where(sized => sized.width >= definition.Bounds.Width)
            .OrderBy(sized => sized.width)
            .Select(sized => $"{sized.sized.size} {sized.sized.orientation.ToString().ToLowerInvariant()} ({Mm(sized.width)})")
            .FirstOrDefault();
        var measurement = device.Tag + "'s rack overview is " + Mm(definition.Bounds.Width) +
            " wide and page " + page.Number + " (" + page.Size + " " +
            page.Orientation.ToString().ToLowerInvariant() + ") gives " + Mm(area.Width) + ".";
        if (fittingSize is not null)
        {
            // Only a size the overview actually fits is named, so the
            // advice can never point at another refusal.
            return measurement + " " + fittingSize + " fits it: change the page size and press again.";
        }
        return measurement + " No sheet size is wide enough — split the rack across two devices.";
    }

    // ── Re-apply ───────────────────────────────────────────────────

    /// <summary>Rebuilds the seed rows for the selected device — one
    /// numeric box per pattern KIND its channels actually use,
    /// pre-filled with the last value typed for that kind, else 0. A
    /// typed value survives rebuilds.</summary>
    void ShowReapplyPane()
    {
        _seedRows.Children.Clear();
        _seedBoxes.Clear();
        _reapplyPreview.Children.Clear();
        _applyReapply.IsEnabled = false;

        var device = Selected();
        if (device is null)
        {
            _reapplyHeading.Text = "NO DEVICE SELECTED";
            _previewReapply.IsEnabled = false;
            _reapplyPreview.Children.Add(Line("Select a PLC device on the left.", QuietBrush));
            return;
        }
        _reapplyHeading.Text = ("RE-APPLY PATTERNS TO " + device.Tag).ToUpperInvariant();
        _previewReapply.IsEnabled = true;

        // Only kinds some channel records — a kind nothing uses has no
        // start number to offer.
        var kinds = new List<string>();
        foreach (FunctionSlot slot in PlcChannels.ChannelsOf(device))
        {
            if (!string.IsNullOrWhiteSpace(slot.PlcKind)
                && !kinds.Contains(slot.PlcKind, StringComparer.OrdinalIgnoreCase))
            {
                kinds.Add(slot.PlcKind);
            }
        }

        // Channels with no recorded kind were not made by this configurator. With no kinds at all,
        // Preview is disabled, because PlanReapply would have nothing it could count.
        if (kinds.Count == 0)
        {
            _reapplyPreview.Children.Add(Line(
                device.Tag + " has no channel that records which pattern it follows, " +
                "so there is nothing to re-apply. Channels created by this configurator " +
                "carry that record.",
                QuietBrush));
            _previewReapply.IsEnabled = false;
            return;
        }

        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (var kind in kinds)
        {
            var box = new CommitTextBox
            {
                Baseline = _seedValues.GetValueOrDefault(kind, "0"),
                Width = 54,
                Margin = new Thickness(4, 0, 12, 0),
                FontSize = PanelChrome.BodyFontSize,
                VerticalAlignment = VerticalAlignment.Center,
            };
            AutomationProperties.SetName(box, kind + " start number");
            // Any edit to a start number disables Apply until the operator previews again, so
            // Apply never runs with seeds whose result has not been shown. The typed text is kept
            // in _seedValues, so it survives the rebuild that the apply itself triggers.
            box.TextChanged += (_, _) =>
            {
                _seedValues[kind] = box.Text;
                _applyReapply.IsEnabled = false;
            };
            row.Children.Add(new TextBlock
            {
                Text = kind + " start",
                FontSize = PanelChrome.BodyFontSize,
                VerticalAlignment = VerticalAlignment.Center,
            });
            row.Children.Add(box);
            _seedBoxes.Add((kind, box));
        }
        _seedRows.Children.Add(row);

        _reapplyPreview.Children.Add(Line("Press Preview re-apply to see what would move.", QuietBrush));
    }

    void PreviewReapply()
    {
        var device = Selected();
        if (device is null || !TrySeeds(out var seeds))
        {
            return;
        }
        PlcReapplyPlan plan = new PlcConfigurator(_document.Project)
            .PlanReapply(device, seeds);
        ShowReapplyPlan(plan);
        _applyReapply.IsEnabled = !plan.IsNoOp;
        Status(plan.IsNoOp
            ? device.Tag + ": addresses already match the patterns."
            : $"{device.Tag}: {plan.ChangedCount} channel(s) would change — Apply runs it as one undo step.");
    }

    void ApplyReapply()
    {
        var device = Selected();
        if (device is null || !TrySeeds(out var seeds))
        {
            return;
        }
        // The plan is made again from the current document and seeds, not taken from the earlier
        // preview. An edit made since the preview is included, and the preview is redrawn to show
        // what actually runs.
        PlcReapplyPlan plan = new PlcConfigurator(_document.Project)
            .PlanReapply(device, seeds);
        ShowReapplyPlan(plan);
        if (plan.IsNoOp)
        {
            _applyReapply.IsEnabled = false;
            Status(device.Tag + ": addresses already match the patterns.");
            return;
        }
        if (!Run("Re-apply PLC addresses to " + device.Tag, stack =>
            {
                foreach (PlcSlotUpdate update in plan.Updates)
                {
                    stack.Execute(new UpdateDeviceSlotCommand(
                        plan.DeviceId, update.SlotId, update.Label, update.Description));
                }
            }))
        {
            return;
        }
        var skipped = plan.Skipped.Count == 0
            ? ""
            : $", {plan.Skipped.Count} skipped";
        Status($"Re-applied {device.Tag} — {plan.ChangedCount} channel(s) changed{skipped}.");
    }

    void ShowReapplyPlan(PlcReapplyPlan plan)
    {
        _reapplyPreview.Children.Clear();
        var changed = plan.Preview.Where(row => row.Changed).ToList();
        if (changed.Count == 0)
        {
            _reapplyPreview.Children.Add(Line(
                "Nothing moves — every re-applicable address already matches its pattern.",
                QuietBrush));
        }
        foreach (PlcAddressChange row in changed)
        {
            _reapplyPreview.Children.Add(Line(
                $"{row.SlotId}   {row.OldLabel}  →  {row.NewLabel}",
                System.Windows.Media.Brushes.Black));
        }
        // Every preview row that did not change is counted as "already correct". Skipped channels
        // are listed separately from plan.Skipped.
        var unchanged = plan.Preview.Count - changed.Count;
        if (unchanged > 0)
        {
            _reapplyPreview.Children.Add(Line($"{unchanged} channel(s) already correct.", QuietBrush));
        }
        foreach (PlcSkippedChannel skipped in plan.Skipped)
        {
            _reapplyPreview.Children.Add(Line("skipped " + skipped.SlotId + " — " + skipped.Reason, QuietBrush));
        }
        foreach (var warning in plan.Warnings)
        {
            _reapplyPreview.Children.Add(Line(warning, WarningBrush));
        }
    }

    /// <summary>Reads every seed box, writing the message on the first
    /// one that is not a whole number.</summary>
    bool TrySeeds(out Dictionary<string, int> seeds)
    {
        seeds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach ((string kind, CommitTextBox box) in _seedBoxes)
        {
            // Invariant integer parsing accepts a sign and surrounding whitespace but not group
            // separators. A value outside the int range also fails and is reported as not a whole
            // number.
            if (!int.TryParse(box.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            {
                Status(kind + " start: \"" + box.Text.Trim() + "\" is not a whole number.");
                return false;
            }
            seeds[kind] = value;
        }
        return true;
    }

    // ── Address patterns ───────────────────────────────────────────

    void ShowPatterns()
    {
        _patternTable.Show(_document.Project.Settings.PlcAddressPatterns);
        // The module-kind column's list is THIS project's pattern table.
        _modules.ShowKinds(_document.Project.Settings.PlcAddressPatterns);
        _applyPatterns.IsEnabled = false;
    }

    void ApplyPatterns()
    {
        PlcPatternTableRead read = _patternTable.Read();
        if (read.Problem is { } problem)
        {
            Status(problem);
            return;
        }
        // Saving the patterns runs only the settings command. Existing addresses are never
        // rewritten here; the resulting SettingsChanged marks the table stale and reloads it,
        // which disables Apply again.
        if (!RunOne("Edit PLC address patterns", new UpdatePlcAddressPatternsCommand(read.Rows)))
        {
            return;
        }
        Status(
            $"Saved {read.Rows.Count} address pattern(s). No existing address moved — " +
            "run Re-apply addresses on each device that should follow the new format.");
    }

    Device? Selected()
        => _selected is { } id ? _document.Project.FindDevice(id) : null;

    // ── Housekeeping ────────────────────────────────────────────────

    /// <summary>Runs <paramref name="body" /> as ONE undo step on the
    /// shared stack; a refusal lands in the status line.</summary>
    bool Run(string label, Action<CommandStack> body)
    {
        // A refusal thrown partway through the body leaves the transaction's using block by
        // exception. Whatever the stack does with the steps already run is its own business; this
        // method only turns an InvalidOperationException into a status message and false. Any
        // other exception propagates.
        try
        {
            using (_document.Stack.BeginTransaction(label))
            {
                body(_document.Stack);
            }
            return true;
        }
        catch (InvalidOperationException refusal)
        {
            Status(label + " failed: " + refusal.Message);
            return false;
        }
    }

    /// <summary>
    /// Runs a single command directly on the shared stack, with no transaction around it; the one
    /// command is already one undo step. An InvalidOperationException from the command becomes a
    /// status message and a false return, so callers stop before they rebuild or report success.
    /// </summary>
    bool RunOne(string what, IEditCommand command)
    {
        try
        {
            _document.Stack.Execute(command);
            return true;
        }
        catch (InvalidOperationException refusal)
        {
            Status(what + " failed: " + refusal.Message);
            return false;
        }
    }

    /// <summary>
    /// Every message also goes to StatusChanged. The colour falls back to the quiet brush, so a
    /// warning colour lasts only until the next message.
    /// </summary>
    void Status(string message, System.Windows.Media.Brush? brush = null)
    {
        _status.Text = message;
        _status.Foreground = brush ?? QuietBrush;
        StatusChanged?.Invoke(message);
    }

    static TextBlock Line(string text, System.Windows.Media.Brush brush)
        => new()
        {
            Text = text,
            Foreground = brush,
            FontSize = PanelChrome.BodyFontSize,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(OverviewInsetMm, 0, OverviewInsetMm, 3),
        };

    static TextBlock Note(string text)
        => new()
        {
            Text = text,
            Foreground = QuietBrush,
            FontSize = PanelChrome.BodyFontSize,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 6, 0, 0),
        };

    static string Channels(int count) => count == 1 ? "1 channel" : count + " channels";

    static string Mm(double millimetres) =>
        millimetres.ToString("0.#", CultureInfo.CurrentCulture) + " mm";

    static System.Windows.Media.Brush Frozen(System.Windows.Media.Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }

    sealed record DeviceRow(DeviceId Id, string Text)
    {
        public override string ToString() => Text;
    }
}
