/*
 * A WPF window for editing a project's terminal strips: a list of strips on the left, and on the
 * right the selected strip's tag, location and rail table, with buttons that add, insert, remove,
 * renumber and bind terminals. Every edit runs through Run, which wraps the commands in one
 * transaction on the document's shared command stack and turns an InvalidOperationException into a
 * status message. Changes reach the view through the document's change event, which queues a
 * single dispatcher rebuild that is held back while the mouse is captured inside the window.
 * Rebuild re-reads the project, repairs the selection and refreshes the list, the heading, the
 * identity boxes and the table.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Terminals;

namespace Torlalia.App.Views.Terminals;

/// <summary>
/// Holds only the selected strip's id and re-reads the strip from the project each time it is
/// needed, so nothing here keeps a stale TerminalStrip after undo or an edit made elsewhere.
/// </summary>
public sealed class TerminalStripsWindow : Window
{
    /// <summary>
    /// Both brushes are frozen once and shared by every instance of the window.
    /// </summary>
    private static readonly Brush RuleBrush = Frozen(Color.FromRgb(208, 208, 208));
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(96, 100, 106));

    private readonly AppDocument _document;
    /// <summary>
    /// Passed to the rail table on every Show; it falls back to NoTerminalConnections.Instance when
    /// the caller supplies none.
    /// </summary>
    private readonly ITerminalConnectionSource _connections;

    /// <summary>The strips, tag first so the rail reads as what electricians say aloud.</summary>
    private readonly ListBox _strips = new() { DisplayMemberPath = nameof(StripRow.Text) };
    /// <summary>
    /// Raises RowCommitted, SelectionChanged and StatusChanged, which the constructor wires to this
    /// window.
    /// </summary>
    private readonly TerminalRailTable _table = new();

    /// <summary>The strip shown on the right; everything that reads the selection goes through here.</summary>
    private StripId? _selected;

    /// <summary>
    /// Its text is rewritten by ShowSelectedStrip on every rebuild and selection change.
    /// </summary>
    private readonly TextBlock _railHeading = new()
    {
        FontWeight = FontWeights.SemiBold,
        FontSize = 11,
        Margin = new Thickness(8, 8, 8, 6),
    };
    /// <summary>
    /// Written only through Status, which also forwards the message to StatusChanged listeners.
    /// </summary>
    private readonly TextBlock _status = new()
    {
        Foreground = QuietBrush,
        Margin = new Thickness(10, 4, 10, 5),
        TextTrimming = TextTrimming.CharacterEllipsis,
    };
    private readonly TextBox _newStripTag = new() { Padding = new Thickness(2, 1, 2, 1) };
    /// <summary>
    /// Readonly but assigned in the constructor, because building it calls an instance method that
    /// a field initializer cannot call.
    /// </summary>
    private readonly Grid _newStripPrompt;

    // The strip's own identity, edited here rather than by hand in the project file.
    private readonly CommitTextBox _stripTag = new() { Width = 110, Margin = new Thickness(6, 0, 14, 0), FontSize = PanelChrome.BodyFontSize, VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Both identity boxes commit into the same method, so editing the location checks the tag
    /// again, and the other way round.
    /// </summary>
    private readonly CommitTextBox _stripLocation = new() { Width = 190, Margin = new Thickness(6, 0, 0, 0), FontSize = PanelChrome.BodyFontSize, VerticalAlignment = VerticalAlignment.Center };
    private readonly Button _deleteStrip = new() { Content = " Delete strip ", Margin = new Thickness(0, 0, 0, 4) };
    private readonly Button _addTerminal = new() { Content = " Add Terminal " };
    /// <summary>
    /// Filled in RightPane, one label per entry of TerminalBlockFields.LevelCounts in the same
    /// order, so SelectedIndex indexes that list directly.
    /// </summary>
    private readonly ComboBox _blockLevels = new() { FontSize = PanelChrome.BodyFontSize, VerticalAlignment = VerticalAlignment.Center, Width = 84 };
    private readonly Button _addBlock = new() { Content = " Add Block " };
    private readonly Button _insertAbove = new() { Content = " Insert Above " };
    private readonly Button _removeTerminal = new() { Content = " Remove " };
    private readonly Button _renumber = new() { Content = " Renumber 1..n " };
    private readonly Button _bindUnbound = new() { Content = " Bind Unbound Symbols " };

    /// <summary>
    /// _rebuildQueued stops a second dispatcher rebuild from being queued before the first one
    /// runs; _deferredWhileCaptured records that Rebuild skipped its work while the mouse was
    /// captured.
    /// </summary>
    private bool _rebuildQueued, _deferredWhileCaptured;

    /// <summary>
    /// The connection source is optional; the document is required and is checked for null before
    /// anything else.
    /// </summary>
    public TerminalStripsWindow(AppDocument document, ITerminalConnectionSource? connections = null)
    {
        ArgumentNullException.ThrowIfNull(document);
        _document = document;
        _connections = connections ?? NoTerminalConnections.Instance;

        Title = "Terminal Strips";
        Width = 940;
        Height = 560;
        MinWidth = 620;
        MinHeight = 320;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        _newStripPrompt = NewStripPrompt();

        var root = new DockPanel();
        var statusBorder = new Border { BorderBrush = RuleBrush, BorderThickness = new Thickness(0, 1, 0, 0), Child = _status };
        DockPanel.SetDock(statusBorder, Dock.Bottom);
        root.Children.Add(statusBorder);
        root.Children.Add(Body());
        Content = root;

        _table.RowCommitted += OnRowCommitted;
        _table.SelectionChanged += SyncButtons;
        _table.StatusChanged += Status;
        _stripTag.Committed += _ => CommitStripIdentity();
        _stripLocation.Committed += _ => CommitStripIdentity();
        _strips.SelectionChanged += OnStripSelectionChanged;

        // The window edits the same live project the main window is reading, so any change to the
        // strips or their elements, wherever it was made, rebuilds this view.
        _document.Changes.Changed += OnDocumentChanged;
        // Unsubscribing on close stops the document from keeping this closed window alive and
        // rebuilding it.
        Closed += (_, _) => _document.Changes.Changed -= OnDocumentChanged;
        // Once capture leaves the window, a rebuild that Rebuild skipped is queued again; it does
        // nothing while capture is still held or when nothing was deferred.
        IsMouseCaptureWithinChanged += (_, _) =>
        {
            if (IsMouseCaptureWithin || !_deferredWhileCaptured)
            {
                return;
            }
            _deferredWhileCaptured = false;
            RequestRebuild();
        };

        // The first strip is selected up front, and Rebuild runs directly rather than through the
        // dispatcher, so the window has content before it is first shown.
        _selected = _document.Project.TerminalStrips.FirstOrDefault()?.Id;
        Rebuild();
        Status(_document.Project.TerminalStrips.Count == 0
            ? "No terminal strips yet — Add strip creates one."
            : "Edits here share the main window's undo history.");
    }

    /// <summary>
    /// Lets the owner mirror every status message, for example in its own status bar.
    /// </summary>
    public event Action<string>? StatusChanged;

    /// <summary>
    /// Three columns: the strip list at 230 wide (at least 150), a 4-wide splitter, and the rail
    /// pane taking the rest (at least 320).
    /// </summary>
    private UIElement Body()
    {
        var panels = new Grid();
        panels.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(230), MinWidth = 150 });
        panels.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
        panels.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 320 });

        var left = LeftPane();
        Grid.SetColumn(left, 0);
        panels.Children.Add(left);

        var splitter = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, Background = RuleBrush };
        Grid.SetColumn(splitter, 1);
        panels.Children.Add(splitter);

        UIElement right = RightPane();
        Grid.SetColumn(right, 2);
        panels.Children.Add(right);
        return panels;
    }

    private UIElement LeftPane()
    {
        var heading = new TextBlock
        {
            Text = "STRIPS",
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Margin = new Thickness(8, 8, 8, 6),
        };

        var addStrip = new Button { Content = " Add strip ", Margin = new Thickness(0, 0, 0, 4) };
        // Add strip only opens the inline prompt; the strip is created by CreateStrip once a tag
        // is confirmed.
        addStrip.Click += (_, _) => BeginNewStrip();
        _deleteStrip.Click += (_, _) => DeleteStrip();

        var buttons = new StackPanel { Margin = new Thickness(8, 6, 8, 8) };
        buttons.Children.Add(_newStripPrompt);
        buttons.Children.Add(addStrip);
        buttons.Children.Add(_deleteStrip);
        var pane = new DockPanel();
        DockPanel.SetDock(heading, Dock.Top);
        DockPanel.SetDock(buttons, Dock.Bottom);
        pane.Children.Add(heading);
        pane.Children.Add(buttons);
        // Added last, so the DockPanel's last-child fill gives the list whatever height the
        // heading and buttons leave.
        pane.Children.Add(_strips);
        return pane;
    }

    private UIElement RightPane()
    {
        // The click handlers are wired here, so RightPane must run only once, as Body does from
        // the constructor.
        _addTerminal.Click += (_, _) => AddTerminal();
        _addBlock.Click += (_, _) => AddBlock();
        _insertAbove.Click += (_, _) => InsertAbove();
        _removeTerminal.Click += (_, _) => RemoveTerminal();
        _renumber.Click += (_, _) => Renumber();
        _bindUnbound.Click += (_, _) => BindUnbound();

        // One entry per level count the app offers, so the number of tiers a block gets is a
        // visible choice next to the Add Block button.
        foreach (int levels in TerminalBlockFields.LevelCounts)
        {
            _blockLevels.Items.Add(TerminalBlockFields.LevelCountLabel(levels));
        }
        // Index 0 is also the fallback AddBlock uses when the selection is out of range.
        _blockLevels.SelectedIndex = 0;
        _blockLevels.Margin = new Thickness(0, 0, 4, 0);
        AutomationProperties.SetName(_blockLevels, "Block levels");
        AutomationProperties.SetName(_addBlock, "Add multi-level block");

        var strip = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8, 6, 8, 8) };
        // The level selector is placed immediately before Add Block, so the count reads as part of
        // that button.
        foreach (Button button in new[] { _addTerminal, _addBlock, _insertAbove, _removeTerminal, _renumber, _bindUnbound })
        {
            button.Margin = new Thickness(0, 0, 6, 0);
            if (button == _addBlock)
            {
                strip.Children.Add(_blockLevels);
            }
            strip.Children.Add(button);
        }

        UIElement identity = StripIdentityRow();

        var pane = new DockPanel();
        DockPanel.SetDock(_railHeading, Dock.Top);
        DockPanel.SetDock(identity, Dock.Top);
        DockPanel.SetDock(strip, Dock.Bottom);
        pane.Children.Add(_railHeading);
        pane.Children.Add(identity);
        pane.Children.Add(strip);
        // The table is the last child, so it fills the space between the identity row and the
        // button strip.
        pane.Children.Add(_table);
        return pane;
    }

    /// <summary>
    /// The strip's own name and where it sits. A blank tag is refused, so a strip can never be
    /// emptied by a slip mid-typing.
    /// </summary>
    private UIElement StripIdentityRow()
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8, 0, 8, 6) };
        row.Children.Add(FieldLabel("Tag"));
        row.Children.Add(_stripTag);
        row.Children.Add(FieldLabel("Location"));
        row.Children.Add(_stripLocation);
        AutomationProperties.SetName(_stripTag, "Strip tag");
        AutomationProperties.SetName(_stripLocation, "Strip location");
        return row;
    }

    private static TextBlock FieldLabel(string text) => new()
    {
        Text = text,
        FontSize = PanelChrome.BodyFontSize,
        VerticalAlignment = VerticalAlignment.Center,
    };

    private Grid NewStripPrompt()
    {
        var prompt = new Grid { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 0, 0, 6) };
        prompt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        prompt.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var create = new Button { Content = " Create ", Margin = new Thickness(4, 0, 0, 0) };
        create.Click += (_, _) => CreateStrip();
        // Enter creates the strip, and Escape hides the prompt and returns focus to the strip
        // list; both mark the key handled so it goes no further.
        _newStripTag.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                CreateStrip();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                prompt.Visibility = Visibility.Collapsed;
                _strips.Focus();
                e.Handled = true;
            }
        };

        Grid.SetColumn(_newStripTag, 0);
        Grid.SetColumn(create, 1);
        prompt.Children.Add(_newStripTag);
        prompt.Children.Add(create);
        return prompt;
    }

    // ------------------------------------------------------------------ rebuild

    private void OnDocumentChanged(DocumentChange change)
    {
        // Only strip-level changes and element modifications rebuild the view; every other kind of
        // change is ignored.
        if (change is TerminalStripsChanged or ElementModified)
        {
            RequestRebuild();
        }
    }

    /// <summary>
    /// Coalesced behind the dispatcher so a transaction that adds a strip and then its terminals
    /// rebuilds once, not once per event.
    /// </summary>
    private void RequestRebuild()
    {
        if (_rebuildQueued)
        {
            return;
        }
        _rebuildQueued = true;
        // Background priority runs after input and rendering work; the flag is cleared before
        // Rebuild so a change raised during the rebuild can queue another.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            _rebuildQueued = false;
            Rebuild();
        });
    }

    private void Rebuild()
    {
        if (IsMouseCaptureWithin)
        {
            // While something in the window holds the mouse (an open dropdown, say), rebuilding
            // would erase whatever the designer is holding; the deferred rebuild comes around once
            // the capture is released.
            _deferredWhileCaptured = true;
            return;
        }

        IReadOnlyList<TerminalStrip> strips = _document.Project.TerminalStrips;
        // Drops a selection whose strip no longer exists, as after an undo or a delete, and then
        // falls back to the first strip, or to none when the project has no strips.
        if (_selected is { } wanted && strips.All(strip => strip.Id != wanted))
        {
            _selected = null;
        }
        _selected ??= strips.FirstOrDefault()?.Id;

        // Detached while the list is refilled, so clearing and reselecting rows does not run
        // OnStripSelectionChanged, which would also clear the table's row selection.
        _strips.SelectionChanged -= OnStripSelectionChanged;
        _strips.Items.Clear();
        foreach (TerminalStrip strip in strips)
        {
            _strips.Items.Add(new StripRow(strip.Id, $"{strip.Tag} — {Count(strip.Terminals.Count)}"));
            if (strip.Id == _selected)
            {
                // The row just added is the last item, so Count - 1 is its index.
                _strips.SelectedIndex = _strips.Items.Count - 1;
            }
        }
        _strips.SelectionChanged += OnStripSelectionChanged;

        ShowSelectedStrip();
        SyncButtons();
    }

    private void OnStripSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A user pick in the list replaces the selection and drops the table's selected row, which
        // belongs to the previous strip.
        _selected = (_strips.SelectedItem as StripRow)?.Id;
        _table.Select(null);
        ShowSelectedStrip();
        SyncButtons();
    }

    private void ShowSelectedStrip()
    {
        TerminalStrip? strip = Strip();
        // The whole heading is upper-cased, tag included, for example "X1 — 3 TERMINALS IN RAIL
        // ORDER".
        _railHeading.Text = strip is null ? "NO STRIP SELECTED" : $"{strip.Tag} — {Count(strip.Terminals.Count)} IN RAIL ORDER".ToUpperInvariant();
        _stripTag.IsEnabled = strip is not null;
        _stripLocation.IsEnabled = strip is not null;

        // Do not yank a box out from under someone who is typing into it.
        Refill(_stripTag, strip?.Tag ?? "");
        Refill(_stripLocation, strip?.Location ?? "");

        _table.Show(strip, _connections);
    }

    /// <summary>
    /// Leaves a focused box alone when its trimmed text differs from its baseline, meaning an
    /// uncommitted edit is in progress; otherwise the baseline takes the new value.
    /// </summary>
    private static void Refill(CommitTextBox box, string value)
    {
        if (box.IsKeyboardFocusWithin && !string.Equals(box.Text.Trim(), box.Baseline, StringComparison.Ordinal))
        {
            return;
        }
        box.Baseline = value;
    }

    private void SyncButtons()
    {
        TerminalStrip? strip = Strip();
        // A row counts as selected only if the table's selected terminal is found in this strip,
        // so a selection left over from another strip does not enable Insert Above or Remove.
        bool rowSelected = strip is not null && _table.SelectedTerminal is { } id && TerminalNumbering.IndexOf(strip, id) >= 0;
        _deleteStrip.IsEnabled = strip is not null;
        _addTerminal.IsEnabled = strip is not null;
        _addBlock.IsEnabled = strip is not null;
        _blockLevels.IsEnabled = strip is not null;
        _bindUnbound.IsEnabled = strip is not null;
        // Renumber needs at least one terminal; the other strip actions need only a strip.
        _renumber.IsEnabled = strip?.Terminals is { Count: > 0 };
        _insertAbove.IsEnabled = rowSelected;
        _removeTerminal.IsEnabled = rowSelected;
    }

    // ------------------------------------------------------------------ creating a strip

    private void BeginNewStrip()
    {
        // The prompt opens pre-filled with a suggested tag, selected so that typing replaces it.
        _newStripTag.Text = TerminalNumbering.SuggestStripTag(_document.Project);
        _newStripPrompt.Visibility = Visibility.Visible;
        _newStripTag.Focus();
        _newStripTag.SelectAll();
    }

    private void CreateStrip()
    {
        string tag = _newStripTag.Text.Trim();
        if (tag.Length == 0)
        {
            Status("Type a tag for the new strip, e.g. X1.");
            return;
        }

        // Naming a strip another strip already carries would leave every schedule anchored on the
        // tag unable to say which one was meant.
        TerminalStrip? clash = _document.Project.TerminalStrips.FirstOrDefault(
            strip => string.Equals(strip.Tag, tag, StringComparison.OrdinalIgnoreCase));
        if (clash is not null)
        {
            _newStripPrompt.Visibility = Visibility.Collapsed;
            _selected = clash.Id;
            Rebuild();
            Status($"{clash.Tag} already exists — selected it.");
            return;
        }

        // The command is kept in a variable so its StripId can be read after it runs, to select
        // the new strip.
        var add = new AddTerminalStripCommand(tag);
        // If the command is refused, the prompt stays open with the tag still in it, and Run has
        // already reported why.
        if (!Run("Create strip " + tag, stack => stack.Execute(add)))
        {
            return;
        }
        _newStripPrompt.Visibility = Visibility.Collapsed;
        _selected = add.StripId;
        Rebuild();
        Status($"Created strip {tag}.");
    }

    private void CommitStripIdentity()
    {
        TerminalStrip? strip = Strip();
        if (strip is null)
        {
            return;
        }

        string tag = _stripTag.Text.Trim();
        string location = _stripLocation.Text.Trim();

        // Blank is not a value here: the strip's name is what everything else is keyed on.
        if (tag.Length == 0)
        {
            // Resetting the baseline to the stored tag undoes the blank entry in the box.
            _stripTag.Baseline = strip.Tag;
            Status("A strip needs a tag — whatever the drawing calls it, e.g. X1.");
            return;
        }

        TerminalStrip? clash = _document.Project.TerminalStrips.FirstOrDefault(
            other => other.Id != strip.Id && string.Equals(other.Tag, tag, StringComparison.OrdinalIgnoreCase));
        if (clash is not null)
        {
            _stripTag.Baseline = strip.Tag;
            Status($"{clash.Tag} already names another strip — two strips cannot share one tag.");
            return;
        }

        string previous = strip.Tag;
        // An unchanged tag and location, compared exactly, add no undo step.
        if (string.Equals(tag, previous, StringComparison.Ordinal) && string.Equals(location, strip.Location, StringComparison.Ordinal))
        {
            return;
        }

        // Tag and location go through a single command, so a rename and a move are one undo step.
        if (!Run($"Edit strip {tag}", stack => stack.Execute(new UpdateTerminalStripCommand(strip.Id, tag, location))))
        {
            return;
        }
        Rebuild();
        // The message depends on which field changed: a location change names the new location or
        // reports it cleared, and a tag change reports the rename.
        Status(string.Equals(tag, previous, StringComparison.Ordinal)
            ? (location.Length == 0 ? $"Cleared {tag}'s location." : $"{tag} is at {location}.")
            : $"Renamed {previous} to {tag} — every schedule, export and reference follows " +
              "automatically, because none of them stores the name.");
    }

    private void DeleteStrip()
    {
        TerminalStrip? strip = Strip();
        if (strip is null)
        {
            return;
        }

        // Counts symbol instances on every page that are bound to any terminal of this strip, only
        // to warn before deleting.
        int boundInstances = BoundInstances(instance => instance.Terminal?.StripId == strip.Id);
        string warning = boundInstances == 0 ? ""
            : "\n\n" + Symbols(boundInstances) + " on the drawing are bound to its terminals and will be left dangling until you unbind them or undo this.";
        if (!Confirm($"Delete strip {strip.Tag} and its {Count(strip.Terminals.Count)}?{warning}", "Delete strip"))
        {
            return;
        }

        // The tag is copied before the removal so the status line can still name the strip.
        string tag = strip.Tag;
        if (!Run("Delete strip " + tag, stack => stack.Execute(new RemoveTerminalStripCommand(strip.Id))))
        {
            return;
        }
        // Clearing the selection lets Rebuild fall back to the first remaining strip.
        _selected = null;
        Rebuild();
        Status("Deleted strip " + tag + ".");
    }

    // ------------------------------------------------------------------ rows

    private void AddTerminal()
    {
        TerminalStrip? strip = Strip();
        if (strip is null)
        {
            return;
        }

        // The new terminal takes the number NextNumber gives for this strip and is appended at the
        // end of the rail.
        string next = TerminalNumbering.NextNumber(strip);
        var add = new AddTerminalCommand(strip.Id, next);
        if (!Run("Add terminal " + next, stack => stack.Execute(add)))
        {
            return;
        }
        // The new row is selected before Rebuild, so the table can show it selected when it is
        // redrawn.
        _table.Select(add.TerminalId);
        Rebuild();
        Status($"Added {strip.Tag} : {next} at the end of the rail.");
    }

    /// <summary>
    /// Levels come off the selector rather than a fixed count. The block id is minted once for
    /// every tier, which is what ties the tiers together as one block straight away.
    /// </summary>
    private void AddBlock()
    {
        TerminalStrip? strip = Strip();
        if (strip is null)
        {
            return;
        }

        int index = _blockLevels.SelectedIndex;
        // An out-of-range index, such as -1 when nothing is selected, falls back to the first
        // level count.
        int levels = index >= 0 && index < TerminalBlockFields.LevelCounts.Count
            ? TerminalBlockFields.LevelCounts[index]
            : TerminalBlockFields.LevelCounts[0];
        IReadOnlyList<string> numbers = TerminalBlockFields.TierNumbers(TerminalNumbering.NextNumber(strip), levels);
        string blockId = TerminalBlockFields.NewBlockId();

        // The lambda sets this to the first tier's id, which the table selects once the block is
        // added.
        TerminalId? first = null;
        // All tiers are added inside one transaction, so one undo removes the whole block.
        if (!Run($"Add {levels}-level block {numbers[0]}", stack =>
        {
            foreach (string number in numbers)
            {
                var add = new AddTerminalCommand(strip.Id, number, blockId: blockId);
                stack.Execute(add);
                first ??= add.TerminalId;
            }
        }))
        {
            return;
        }
        _table.Select(first);
        Rebuild();
        Status($"Added a {levels}-level block as {strip.Tag} : {numbers[0]}–{numbers[^1]} — " +
               $"one rail position, {levels} tiers, one circuit each.");
    }

    /// <summary>
    /// The new row takes the selected rail position and everything below it shifts down. The
    /// displayed numbers may be non-sequential afterwards; Renumber resequences them.
    /// </summary>
    private void InsertAbove()
    {
        TerminalStrip? strip = Strip();
        if (strip is null || _table.SelectedTerminal is not { } selected)
        {
            return;
        }
        // A selected id that is no longer in the strip gives -1, and the insert is abandoned.
        int selectedIndex = TerminalNumbering.IndexOf(strip, selected);
        if (selectedIndex < 0)
        {
            return;
        }
        // Inserting inside a multi-level block cuts it into two. Say so once it is done.
        bool insideBlock = TerminalBlocks.Locate(TerminalBlocks.Of(strip), selected) is { Level: > 1 };

        string number = TerminalNumbering.NextNumber(strip);
        // The index puts the new terminal at the selected position, but its number is the one
        // NextNumber gives, not one that fits that position.
        var add = new AddTerminalCommand(strip.Id, number, index: selectedIndex);
        if (!Run("Insert terminal " + number, stack => stack.Execute(add)))
        {
            return;
        }
        _table.Select(add.TerminalId);
        Rebuild();
        // The reported position is 1-based, so index 0 reads as rail position 1.
        Status($"Inserted {strip.Tag} : {number} at rail position {selectedIndex + 1} — Renumber 1..n to resequence." +
               (insideBlock ? " It landed inside a multi-level block, which now reads as two blocks — undo if that was not meant." : ""));
    }

    private void RemoveTerminal()
    {
        TerminalStrip? strip = Strip();
        if (strip is null || _table.SelectedTerminal is not { } selected)
        {
            return;
        }
        Terminal? terminal = strip.Terminals.FirstOrDefault(t => t.Id == selected);
        if (terminal is null)
        {
            return;
        }

        // Counts symbols on every page bound to this exact terminal, only to warn before removing
        // it.
        int bound = BoundInstances(instance => instance.Terminal?.TerminalId == selected);
        string warning = bound == 0 ? "" : "\n\n" + Symbols(bound) + " on the drawing are bound to it and will be left dangling.";
        if (!Confirm($"Remove terminal {strip.Tag} : {terminal.Number}?{warning}", "Remove terminal"))
        {
            return;
        }

        // The number is copied before the terminal is removed so the status line can name it.
        string number = terminal.Number;
        if (!Run("Remove terminal " + number, stack => stack.Execute(new RemoveTerminalCommand(strip.Id, selected))))
        {
            return;
        }
        _table.Select(null);
        Rebuild();
        Status($"Removed {strip.Tag} : {number}.");
    }

    /// <summary>
    /// Resequences 1..n in rail order, once the designer has seen and accepted the preview.
    /// </summary>
    private void Renumber()
    {
        TerminalStrip? strip = Strip();
        if (strip is null || strip.Terminals.Count == 0)
        {
            return;
        }

        StripGenerator generator = new(_document.Project);
        // The plan is worked out before anything changes; a plan that alters nothing ends with a
        // status message and shows no dialog.
        RenumberStripPlan plan = generator.PlanRenumber(strip);
        if (plan.IsNoOp)
        {
            Status($"{strip.Tag} is already numbered {TerminalNumbering.RenumberRange(plan)} in rail order.");
            return;
        }

        var dialog = new RenumberPreviewDialog(strip.Tag, plan) { Owner = this };
        // Modal: nothing continues until the dialog closes, and only Applied decides whether the
        // plan is carried out.
        dialog.ShowDialog();
        if (!dialog.Applied)
        {
            Status($"Renumber cancelled — {strip.Tag} is unchanged.");
            return;
        }
        ApplyRenumber(plan);
    }

    /// <summary>
    /// Applies a plan the dialog confirmed. Kept separate from the dialog so a plan can be
    /// applied without showing it.
    /// </summary>
    public void ApplyRenumber(RenumberStripPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        // The strip is looked up by the plan's own id, not by the current selection; if it is
        // gone, the label falls back to "strip" and the command itself may be refused.
        TerminalStrip? strip = TerminalNumbering.FindStrip(_document.Project, plan.StripId);
        string tag = strip?.Tag ?? "strip";
        if (!Run("Renumber " + tag, stack => stack.Execute(new RenumberStripCommand(plan.StripId, plan.NewNumbers))))
        {
            return;
        }
        Rebuild();
        Status($"Renumbered {tag} {TerminalNumbering.RenumberRange(plan)} in rail order — {plan.ChangedCount} terminal(s) changed.");
    }

    private void BindUnbound()
    {
        TerminalStrip? strip = Strip();
        if (strip is null)
        {
            return;
        }

        StripGenerator generator = new(_document.Project);
        // The plan is built from the selected strip's tag; it may also say to create that strip,
        // which CreatesStrip reports.
        BindUnboundPlan plan = generator.PlanBindUnbound(strip.Tag);
        if (plan.IsEmpty)
        {
            Status("Every terminal symbol on the drawing is already bound to a strip row.");
            return;
        }

        // FirstNumber 5 with 3 steps reads 5..7, and a single step shows just the one number.
        int last = plan.FirstNumber + plan.Steps.Count - 1;
        string range = plan.Steps.Count == 1 ? $"{plan.FirstNumber}" : $"{plan.FirstNumber}..{last}";
        if (!Confirm($"Bind {Symbols(plan.Steps.Count)} to {plan.StripTag}, numbered {range} in drawing order?", "Bind unbound symbols"))
        {
            return;
        }

        // Strip creation, terminals and bindings are one undo step: Ctrl+Z gives the electrician
        // back exactly what they had, not a half-built strip.
        if (!Run("Build strip " + plan.StripTag, stack =>
        {
            // Without CreatesStrip, the plan's own StripId is used; otherwise it is replaced by
            // the id of the strip created a moment before.
            StripId? stripId = plan.StripId;
            if (plan.CreatesStrip)
            {
                var created = new AddTerminalStripCommand(plan.StripTag);
                stack.Execute(created);
                stripId = created.StripId;
            }
            foreach (TerminalBindStep step in plan.Steps)
            {
                // Each step adds a terminal with its planned number and binds that step's symbol
                // to it at once, so drawing order and numbering stay in step.
                var add = new AddTerminalCommand(stripId!.Value, step.Number);
                stack.Execute(add);
                stack.Execute(new AssignInstanceToTerminalCommand(
                    step.ElementId, new TerminalBinding(stripId.Value, add.TerminalId)));
            }
        }))
        {
            return;
        }
        Rebuild();
        Status($"Bound {Symbols(plan.Steps.Count)} as {plan.StripTag} : {range}.");
    }

    private void OnRowCommitted(TerminalRailTable.TerminalRowEdit edit)
    {
        // An edit that arrives with no strip selected has no strip to apply to and is dropped.
        if (_selected is not { } stripId)
        {
            return;
        }
        // All the row's editable fields go into one update command, so one row commit is one undo
        // step; unlike the other actions, this handler does not call Rebuild.
        if (Run("Edit terminal", stack => stack.Execute(new UpdateTerminalCommand(
            stripId,
            edit.Id,
            edit.Number,
            kind: edit.Kind,
            csaMm2: edit.CsaMm2,
            jumperToNext: edit.JumperToNext,
            blockId: edit.BlockId,
            jumperToNextLevel: edit.JumperToNextLevel))))
        {
            Status($"Updated terminal {edit.Number}.");
        }
    }

    // ------------------------------------------------------------------ helpers

    private TerminalStrip? Strip() => _selected is { } id
        ? TerminalNumbering.FindStrip(_document.Project, id)
        : null;

    /// <summary>
    /// Scans every element on every page, so the cost grows with the size of the drawing.
    /// </summary>
    private int BoundInstances(Func<SymbolInstance, bool> predicate) =>
        _document.Project.Pages
            .SelectMany(page => page.Elements)
            .OfType<SymbolInstance>()
            .Count(predicate);

    /// <summary>Runs the edits as one undo step; a refused edit is reported rather than thrown.</summary>
    private bool Run(string label, Action<CommandStack> body)
    {
        // Disposing the transaction closes it, so every command the body runs lands in one undo
        // step labelled with the given text.
        try
        {
            using (_document.Stack.BeginTransaction(label))
            {
                body(_document.Stack);
            }
            return true;
        }
        catch (InvalidOperationException ex)
        {
            Status(label + " failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Yes is the only answer that counts as confirmation; closing the box counts as No.
    /// </summary>
    private bool Confirm(string text, string caption) =>
        MessageBox.Show(this, text, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

    private void Status(string message)
    {
        _status.Text = message;
        StatusChanged?.Invoke(message);
    }

    /// <summary>
    /// Pluralises for the list, heading and prompts: 1 gives "1 terminal", 0 gives "0 terminals".
    /// </summary>
    private static string Count(int terminals) => terminals == 1 ? "1 terminal" : $"{terminals} terminals";

    /// <summary>
    /// Same rule for symbol counts in warnings and status messages: 1 gives "1 symbol", 3 gives "3
    /// symbols".
    /// </summary>
    private static string Symbols(int instances) => instances == 1 ? "1 symbol" : $"{instances} symbols";

    /// <summary>
    /// A frozen brush cannot be changed, which lets one instance be shared by the static fields
    /// without change tracking.
    /// </summary>
    private static Brush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// The list shows Text through DisplayMemberPath, and ToString returns the same text wherever
    /// the row is turned into a string.
    /// </summary>
    private sealed record StripRow(StripId Id, string Text)
    {
        public override string ToString() => Text;
    }
}
