/*
 * Hosts the whole editing session: it owns the open project, builds the ribbon in code, and routes
 * each ribbon, menu and keyboard action to a project command, a tool switch, a dialog or an
 * export. `_document` is the one piece of shared state, and `AttachDocument` is the only place it
 * changes. That method closes the project's tracked windows, unhooks and disposes the old project,
 * then re-points the canvas, properties panel, page tabs and ribbon at the new one. The ribbon
 * must be built before the first attach, because the attach writes to the undo, redo and paste
 * buttons. A two-minute timer saves recovery snapshots whenever a change event has marked the
 * project dirty, a real save clears that flag, and nearly every action reports its outcome through
 * the status bar.
 */
using System.IO;
using Torlalia.App.Canvas;
using Torlalia.App.Documents;
using Torlalia.App.Editing;
using Torlalia.App.Layout;
using Torlalia.App.Library;
using Torlalia.App.Updates;
using Torlalia.App.Ribbon;
using Torlalia.App.Tools;
using Torlalia.App.Views;
using Torlalia.App.Views.Help;
using Torlalia.App.Views.Numbering;
using Torlalia.App.Views.Palette;
using Torlalia.App.Views.Plc;
using Torlalia.App.Views.Plugs;
using Torlalia.App.Views.Reports;
using Torlalia.App.Views.Revisions;
using Torlalia.App.Views.SymbolEditor;
using Torlalia.App.Views.Terminals;
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.CrossReferences;
using Torlalia.Engine.Reports;
using Torlalia.Engine.Terminals;
using Torlalia.Export.Csv;
using Torlalia.Export.Pdf;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;

namespace Torlalia.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// These controls are created in code rather than markup: `BuildRibbon` and the tab builders
    /// assign them, so anything that reads them, such as `SyncUndoMenus`, must run after
    /// `BuildRibbon`.
    /// </summary>
    private ToggleButton PointerButton;
    private ToggleButton WireButton;
    private ToggleButton TextButton;
    private ToggleButton LocationButton;
    private ToggleButton PageLinkButton;
    private Button UndoButton;
    private Button RedoButton;
    private Button PasteButton;
    private ToggleButton SymbolLinksToggle;
    /// <summary>
    /// True while `RefreshWireTypes` refills the picker, so the selection changes raised by the
    /// refill are not taken as a user choosing a new default wire type.
    /// </summary>
    private bool _fillingWireTypes;
    /// <summary>
    /// The most tiles the ribbon's symbol gallery asks `GalleryIds` for; ids that are no longer in
    /// the library are skipped, so fewer may show.
    /// </summary>
    private const int GalleryCount = 7;
    /// <summary>
    /// Built once by `GalleryTileTemplate` and then shared by every gallery tile across all
    /// rebuilds.
    /// </summary>
    private static ControlTemplate? _galleryTemplate;
    /// <summary>
    /// Replaced, not edited, whenever a symbol is saved or deleted: `Reload` returns a new library,
    /// and the palette and gallery are then fed the new one.
    /// </summary>
    private SymbolLibrary _library;
    private readonly PanelDocking _docking;
    /// <summary>
    /// The project being edited; only `AttachDocument` changes it, and every handler reads it at
    /// call time, so each acts on whichever project is current.
    /// </summary>
    private AppDocument _document;
    /// <summary>
    /// Fires every two minutes for as long as the window lives; each tick writes a snapshot only if
    /// `_recoveryDirty` is set.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _autosave;
    /// <summary>
    /// Set by any document change and cleared by a successful snapshot, a real save or a restore,
    /// so a tick with nothing new does no disk work.
    /// </summary>
    private bool _recoveryDirty;
    /// <summary>
    /// Shared by the three CSV report exports as the save dialog's file-type filter.
    /// </summary>
    private const string CsvFilter = "Comma-separated values (*.csv)|*.csv";

    // Both ribbon wells are replaced live (`RefreshSymbolGallery`, `RefreshWireTypes`).
    private readonly ContextMenu _panelsMenu = new();
    private readonly ComboBox _wireTypePicker = new();
    private readonly StackPanel _symbolGallery = new() { Orientation = Orientation.Horizontal };
    /// <summary>
    /// Usage order behind the symbol gallery; a palette pick or a gallery click touches a symbol's
    /// id and moves it to the front.
    /// </summary>
    private readonly RecentSymbols _recentSymbols = new();
    /// <summary>
    /// A single wire tool instance is reused for every activation, so `SyncToolButtons` can compare
    /// it by reference and the pointer tool's drag-to-wire hand-off reaches the same tool.
    /// </summary>
    private readonly Tools.WireTool _wireTool = new();
    private readonly PalettePanel _palette = new();
    private readonly PropertiesPanel _properties = new();
    /// <summary>
    /// Loaded once when the field initialises, before the constructor body runs, and then handed to
    /// the docking manager.
    /// </summary>
    private readonly PanelLayoutStore _panelLayout = PanelLayoutStore.Load();
    /// <summary>
    /// Holds the project windows opened from this window, so `AttachDocument` can close them all
    /// when the project is replaced.
    /// </summary>
    private readonly DocumentWindows _documentWindows = new();
    private readonly RecoveryStore _recovery = new(null);
    /// <summary>
    /// Persisted on/off state for the linked-item lines; read once at start-up and written by each
    /// toggle.
    /// </summary>
    private readonly SymbolLinkPreference _symbolLinks = new();

    /// <summary>
    /// Wires the window together in an order the later steps rely on: docking and palette first,
    /// then the ribbon, which creates the buttons, then the first project attach, which syncs those
    /// buttons, then timers, canvas events and key bindings.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        // Only the palette and properties panel are dockable; the saved layout decides where each
        // sits, and `CentreHost` keeps the canvas.
        _docking = new PanelDocking(
            this,
            Regions,
            CentreHost,
            new Dictionary<PanelId, FrameworkElement>
            {
                [PanelId.Palette] = _palette,
                [PanelId.Properties] = _properties,
            },
            _panelLayout);
        // Escape pressed inside a docked or floating panel window ends up here too, so the tool
        // resets no matter where the keyboard is.
        _docking.EscapePressed += ReturnToPointer;
        _library = SymbolLibrary.Load();
        _palette.Load(_library);
        // The first of two subscribers to `SymbolChosen`: this one activates the placing tool, and
        // the one added later in `BuildRibbon` updates the gallery.
        _palette.SymbolChosen += OnPaletteSymbolChosen;
        _palette.SearchDismissed += FocusCanvas;
        _palette.EscapePressed += ReturnToPointer;
        // The three editor requests differ only in the seed symbol and the `asCopy` flag passed to
        // `OpenSymbolEditor`.
        _palette.NewSymbolRequested += () => OpenSymbolEditor(null, asCopy: false);
        _palette.EditSymbolRequested += symbol => OpenSymbolEditor(symbol, asCopy: false);
        _palette.NewFromSymbolRequested += symbol => OpenSymbolEditor(symbol, asCopy: true);
        _palette.SymbolDeleted += OnSymbolDeleted;

        // Must come before `AttachDocument` and before the symbol-links toggle is read below,
        // because it is what creates the undo, redo, paste and toggle buttons.
        BuildRibbon();
        _docking.AttachViewMenu(_panelsMenu);
        _properties.StatusChanged += message => StatusText.Text = message;
        PageTabs.StatusChanged += message => StatusText.Text = message;

        // Element 0 is the program itself, so a project path given on the command line is element
        // 1; a missing argument or a missing file opens a new standard project instead.
        var args = Environment.GetCommandLineArgs();
        _document = args.Length > 1 && File.Exists(args[1]) ? AppDocument.Open(args[1]) : AppDocument.NewStandard();
        // `_document` already refers to this project, so this first attach skips the
        // unhook-and-dispose branch and only hooks up events and views.
        AttachDocument(_document);

        _autosave = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMinutes(2) };
        _autosave.Tick += (_, _) => TakeRecoverySnapshot();
        _autosave.Start();
        // `Loaded` handlers run in the order added, and the recovery dialog is modal, so the
        // update check starts only after that dialog has closed.
        Loaded += (_, _) => OfferRecovery();
        Loaded += (_, _) => OfferStartupUpdate();
        // Closing the window normally removes the recovery files, so only a session that ended
        // without a clean close leaves snapshots for `OfferRecovery` to find.
        Closed += (_, _) => _recovery.Discard();

        // The saved preference drives both the canvas and the ribbon toggle, so the two agree from
        // the start.
        Canvas.ShowSymbolLinks = _symbolLinks.ShowSymbolLinks;
        SymbolLinksToggle.IsChecked = Canvas.ShowSymbolLinks;

        Canvas.StatusChanged += m => StatusText.Text = m;
        // Example: a cursor at (12.34, 5.0) mm shows the grid zone label of the current page, then
        // "X 12.3  Y 5.0 mm".
        Canvas.CursorMoved += p =>
            CursorText.Text = $"Ref {GridReference.ZoneOf(_document.CurrentPage, p).Label}  |  " +
                              $"X {p.X:0.0}  Y {p.Y:0.0} mm";
        // A zoom of 1.25 reads "125%".
        Canvas.ViewChanged += () => ZoomText.Text = $"{Canvas.Zoom * 100:0}%";
        Canvas.Tools.ActiveChanged += SyncToolButtons;
        // The pointer tool hands a drag over to wiring: this callback switches to the shared wire
        // tool and replays the mouse-down at the drag's origin, so the wire starts exactly where
        // the drag began.
        if (Canvas.Tools.Pointer is PointerTool pointer)
            pointer.StartWireAt = origin =>
            {
                Canvas.Tools.Activate(_wireTool);
                Canvas.Tools.MouseDown(origin);
                return true;
            };

        // Command bindings between File menu and toolbar share the same wiring.
        CommandBindings.Add(new CommandBinding(ApplicationCommands.New, (_, _) => OnNew(this, null!)));
        // The handlers ignore both of their arguments, so `null!` is passed for the event args.
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, (_, _) => OnOpen(this, null!)));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, (_, _) => OnSave(this, null!)));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (_, _) => OnUndo(this, null!)));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (_, _) => OnRedo(this, null!)));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (_, _) => StatusText.Text = EditingActions.Copy(_document)));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (_, _) => StatusText.Text = EditingActions.Paste(_document)));
        InputBindings.Add(new KeyBinding(ApplicationCommands.Redo, Key.Y, ModifierKeys.Control));
        // Zoom to fit is Ctrl+0, actual size Ctrl+1; F12 updates cross-references.
        InputBindings.Add(new KeyBinding(new RelayUiCommand(() => Canvas.ZoomToFit()), Key.D0, ModifierKeys.Control));
        InputBindings.Add(new KeyBinding(new RelayUiCommand(() => Canvas.ZoomTo(1.0)), Key.D1, ModifierKeys.Control));
        InputBindings.Add(new KeyBinding(new RelayUiCommand(() => Canvas.RefreshDerived()), Key.F12, ModifierKeys.None));
        // Ctrl+E focuses the palette's search box.
        InputBindings.Add(new KeyBinding(new RelayUiCommand(FocusPaletteSearch), Key.E, ModifierKeys.Control));
        // The preview stage sees Delete before the focused control does, which lets
        // `OnPreviewKeyDown` take the key for the canvas.
        PreviewKeyDown += OnPreviewKeyDown;

        // Only the first skipped file is named, next to the total count.
        if (_library.Failures.Count > 0)
            StatusText.Text = $"Symbol library: {_library.Failures.Count} file(s) skipped — {_library.Failures[0]}";
    }

    #region Document lifecycle

    /// <summary>
    /// Makes a project current; it is called for the first project, New, Open and recovery restore.
    /// </summary>
    private void AttachDocument(AppDocument document)
    {
        // A window from the old project would later write to a project that is
        // no longer open, through services that no longer exist either, so they
        // are closed here when the project is replaced.
        var closedWindows = _documentWindows.CloseAll();

        // Skipped when re-attaching the same instance, which happens on the constructor's first
        // call; otherwise the old project's handlers are removed before it is disposed, so it
        // raises nothing into this window afterwards.
        if (!ReferenceEquals(_document, document))
        {
            _document.Stack.StackChanged -= SyncUndoMenus;
            _document.Changes.Changed -= OnDocumentChangedForRecovery;
            _document.Changes.Changed -= OnDocumentChangedForRibbon;
            _document.Dispose();
        }

        _document = document;
        document.Changes.Changed += OnDocumentChangedForRecovery;
        document.Changes.Changed += OnDocumentChangedForRibbon;
        Canvas.Attach(document);
        _properties.Attach(document);
        PageTabs.Attach(document);
        document.Stack.StackChanged += SyncUndoMenus;
        // The event subscriptions only react to later changes, so the undo buttons, wire-type
        // picker and title are brought in line with the new project right away.
        SyncUndoMenus();
        RefreshWireTypes();
        UpdateTitle();

        // The message appears only when windows were actually closed, which never happens on the
        // first attach.
        if (closedWindows > 0)
            StatusText.Text = $"Closed {closedWindows} project window(s) — they belonged to the project that "
                + "was open. Re-open them from the Project menu.";
    }

    /// <summary>
    /// The window title follows the file name in the task bar, following the
    /// desktop pattern (document name first, application after the dash).
    /// </summary>
    private void UpdateTitle()
    {
        // A project that has never been saved shows as "Untitled"; otherwise the name is the file
        // name with its extension but without its folder.
        string name = _document.FilePath is null
            ? "Untitled"
            : Path.GetFileName(_document.FilePath);
        Title = $"{name} — CrossWyers";
    }

    private void SyncUndoMenus()
    {
        // With an undo label of "Move" the tip reads "Undo Move (Ctrl+Z)"; with no label it falls
        // back to the plain text.
        UndoButton.ToolTip = _document.Stack.UndoLabel is { } u ? $"Undo {u} (Ctrl+Z)" : "Undo (Ctrl+Z)";
        RedoButton.ToolTip = _document.Stack.RedoLabel is { } r ? $"Redo {r} (Ctrl+Y)" : "Redo (Ctrl+Y)";
        UndoButton.IsEnabled = _document.Stack.CanUndo;
        RedoButton.IsEnabled = _document.Stack.CanRedo;
        // Paste availability is read here, so it is updated on each attach and on each change of
        // the undo stack.
        PasteButton.IsEnabled = EditingActions.CanPaste;
    }

    private void SyncToolButtons()
    {
        // Pointer and wire are compared by instance, while the other tools are matched by type,
        // because a new instance of those is created on each activation.
        PointerButton.IsChecked = Canvas.Tools.Active == Canvas.Tools.Pointer;
        WireButton.IsChecked = Canvas.Tools.Active == _wireTool;
        LocationButton.IsChecked = Canvas.Tools.Active is LocationTool;
        TextButton.IsChecked = Canvas.Tools.Active is Tools.TextTool;
        PageLinkButton.IsChecked = Canvas.Tools.Active is PageLinkTool;
        // A palette pick is consumed by the tool it turns on — un-highlight the
        // tile the moment it is finished or escaped.
        if (Canvas.Tools.Active is not PlaceSymbolTool) _palette.ClearSelection();
    }

    /// <summary>
    /// Gives the canvas the keyboard. The window is activated first: with another
    /// app in front, `Focus()` alone left the keys going to that other window.
    /// </summary>
    private void FocusCanvas()
    {
        if (!IsActive)
            Activate();
        Canvas.Focus();
    }

    #endregion

    #region File / Exit

    /// <summary>
    /// Escape over any part of the app, including a floating panel window,
    /// returns a tool mode to the pointer and gives the canvas the keyboard.
    /// </summary>
    private void ReturnToPointer()
    {
        Canvas.Tools.ReturnToPointer();
        FocusCanvas();
    }

    /// <summary>
    /// New Project replaces the open project without prompting.
    /// Save As… is <see cref="OnSaveAs"/>.
    /// </summary>
    private void OnNew(object sender, RoutedEventArgs e) => AttachDocument(AppDocument.NewStandard());

    private void OnOpen(object sender, RoutedEventArgs e)
    {
        // Cancelling the dialog leaves everything as it was.
        var dialog = new OpenFileDialog { Filter = "CrossWyers project (*.elecproj)|*.elecproj" };
        if (dialog.ShowDialog(this) != true)
            return;
        // A failure to open leaves the current project attached and untouched.
        try { AttachDocument(AppDocument.Open(dialog.FileName)); }
        catch (Exception error) { MessageBox.Show(this, error.Message, "Could not open project", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        // A project that has never been saved has no path, so Save falls through to Save As.
        if (_document.FilePath is null)
        {
            OnSaveAs(sender, e);
            return;
        }
        // A failed save returns before the recovery file is discarded, so the snapshot stays as
        // the fallback.
        try { _document.Save(); }
        catch (Exception error) { MessageBox.Show(this, error.Message, "Could not save project", MessageBoxButton.OK, MessageBoxImage.Error); return; }
        DiscardRecoveryAfterRealSave();
        StatusText.Text = "Saved " + _document.FilePath;
    }

    private void OnSaveAs(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog { Filter = "CrossWyers project (*.elecproj)|*.elecproj", DefaultExt = ".elecproj" };
        if (dialog.ShowDialog(this) != true)
            return;
        try { _document.SaveAs(dialog.FileName); }
        catch (Exception error) { MessageBox.Show(this, error.Message, "Could not save project", MessageBoxButton.OK, MessageBoxImage.Error); return; }
        DiscardRecoveryAfterRealSave();
        // Save As changes the file path, so the title must be refreshed; a plain Save keeps the
        // path and skips this.
        UpdateTitle();
        StatusText.Text = "Saved " + dialog.FileName;
    }

    /// <summary>
    /// Every kind of change marks the project dirty; the snapshot itself waits for the next timer
    /// tick.
    /// </summary>
    private void OnDocumentChangedForRecovery(Torlalia.Core.Events.DocumentChange change) => _recoveryDirty = true;

    /// <summary>
    /// Run by the autosave timer. Example: one edit sets the flag, the next tick writes a snapshot
    /// and clears it, and a tick with no edit in between returns at once.
    /// </summary>
    internal void TakeRecoverySnapshot()
    {
        if (!_recoveryDirty) return;                       // nothing new since the last snapshot
        var problem = _recovery.Snapshot(_document);       // null on success
        if (problem is null) _recoveryDirty = false;       // a failed attempt retries on the next tick
        else StatusText.Text = problem;                    // a full disk must be seen, or "autosave" is a lie
    }

    /// <summary>
    /// A real save makes the recovery file pointless — and, worse, stale: left
    /// behind it would resurface as an "unsaved work" prompt on the next launch
    /// after a good save. Called only where the save actually landed.
    /// </summary>
    private void DiscardRecoveryAfterRealSave()
    {
        _recovery.Discard();
        _recoveryDirty = false;   // a change accepted while the save dialog was open re-arms the next tick
    }

    /// <summary>
    /// Runs once after the window loads. It offers the first snapshot the scan returns and tells
    /// the dialog how many exist; a choice other than Restore or Discard All calls nothing on the
    /// store.
    /// </summary>
    private void OfferRecovery()
    {
        var snapshots = _recovery.Scan();
        if (snapshots.Count == 0) return;
        var dialog = new RecoveryDialog(snapshots[0], snapshots.Count) { Owner = this };
        dialog.ShowDialog();
        switch (dialog.Choice)
        {
            case RecoveryChoice.Restore:
                // The recovered project goes through `AttachDocument` like any other, so it
                // replaces the start-up project.
                AttachDocument(AppDocument.Recover(snapshots[0].Path));
                _recovery.Adopt(snapshots[0].Path);   // its existing snapshots carry on — a second crash still finds work
                // The restored project matches the adopted snapshot, so no new snapshot is taken
                // until a further edit.
                _recoveryDirty = false;
                StatusText.Text = "Recovered unsaved work — save it properly when you are done.";
                break;
            case RecoveryChoice.DiscardAll:
                _recovery.DiscardAll();
                break;
        }
    }

    private void OnExit(object sender, RoutedEventArgs e) => Close();

    private void OnHowTo(object sender, RoutedEventArgs e) =>
        new HowToWindow { Owner = this }.Show();   // non-modal: follow it while you work

    private void OnUpdate(object sender, RoutedEventArgs e) =>
        new UpdateDialog { Owner = this }.ShowDialog();

    /// <summary>
    /// Checks for a newer version in the background and names it once — the
    /// standard desktop "a new version is available" prompt. Stays quiet when
    /// there is nothing to offer; turn it off in <see cref="UpdateDialog"/>
    /// if it nags.
    /// </summary>
    private async void OfferStartupUpdate()
    {
        // With the start-up check turned off, no update service is created at all.
        var preference = new UpdateStartupPreference();
        if (!preference.CheckOnStartup) return;
        var service = new ManifestUpdateService();
        // The await keeps the window responsive during the check; it resumes on the UI thread,
        // which lets it show the dialog.
        var result = await service.CheckAsync();
        if (!result.CanApply) return;
        // `Show` is non-modal, so the prompt does not block work in the main window.
        new UpdateDialog(service, preference, result) { Owner = this }.Show();
    }

    private void OnAbout(object sender, RoutedEventArgs e) =>
        new AboutDialog { Owner = this }.ShowDialog();

    #endregion

    #region Project / Preferences / Export

    private void OnCrossRefFormat(object sender, RoutedEventArgs e)
    {
        string current = _document.Project.Settings.CrossRefFormat;
        var dialog = new CrossRefFormatDialog(current) { Owner = this };
        dialog.ShowDialog();
        // A cancelled dialog and an unchanged template both return without a command, so no empty
        // undo step is recorded.
        if (!dialog.Accepted || dialog.ChosenFormat == current) return;
        // Run through the undo stack, so the format change can be undone like any edit.
        _document.Stack.Execute(new SetCrossRefFormatCommand(dialog.ChosenFormat));
        StatusText.Text = $"Cross-references now print as {CrossRefFormat.Render(dialog.ChosenFormat, 1, CrossRefFormatDialog.SampleZone)} (template {dialog.ChosenFormat}) — every sheet follows.";
    }

    private void OnPageSetup(object sender, RoutedEventArgs e)
    {
        // The page is captured before the dialog opens, so the command targets the sheet that was
        // current when setup began.
        var page = _document.CurrentPage;
        var dialog = new PageSetupDialog(page) { Owner = this };
        dialog.ShowDialog();
        if (!dialog.Accepted) return;
        // The grid zoning is a sheet setting along with size and orientation;
        // the dialog carries it too, so leaving it out would silently drop a
        // customised zoning on Apply.
        bool sizeChanged = dialog.ChosenSize != page.Size || dialog.ChosenOrientation != page.Orientation;
        var grid = dialog.ChosenGridRef;
        // The zone text covers the first to the last row label and columns 1 to `Columns`; for a
        // grid of 6 rows and 8 columns the columns part reads "1–8".
        string gridText = $"A–{grid.RowLabel(grid.Rows - 1)} 1–{grid.Columns}";
        // The template is compared too, so a change made only to it is applied.
        if (!sizeChanged && grid == page.GridRef && dialog.ChosenTemplateId == page.TemplateId)
        {
            StatusText.Text = $"{page.Name} is already {dialog.ChosenSize} {dialog.ChosenOrientation}, zoned {gridText}.";
            return;
        }
        // Size, orientation, grid and template travel in one command, so a single undo restores
        // all of them together.
        _document.Stack.Execute(new SetPageSetupCommand(
            page.Id, dialog.ChosenSize, dialog.ChosenOrientation, grid, dialog.ChosenTemplateId));
        if (sizeChanged) Canvas.ZoomToFit();   // same content, new area — frame it, don't leave it off-screen
        StatusText.Text = sizeChanged
            ? $"{page.Name} is now {dialog.ChosenSize} {dialog.ChosenOrientation}, zoned {gridText} — "
              + "the title block follows the sheet size."
            : $"{page.Name} is now zoned {gridText}.";
    }

    private void OnExportPdf(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog
        {
            Filter = "PDF document (*.pdf)|*.pdf",
            DefaultExt = ".pdf",
            FileName = Path.GetFileNameWithoutExtension(_document.FilePath ?? "Untitled") + ".pdf",
        };
        if (dialog.ShowDialog(this) != true)
            return;
        try
        {
            // Every page of the project is exported together with the project's current
            // cross-references.
            ProjectPdfExporter.Export(_document.Project, _document.Project.Pages, dialog.FileName, _document.CrossReferences);
            StatusText.Text = "Exported " + dialog.FileName;
        }
        catch (Exception error) { MessageBox.Show(this, error.Message, "PDF export failed", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    /// <summary>
    /// Builds the terminal lists and the device schedule at export time, so the appendix reflects
    /// the project as it stands when the file is written.
    /// </summary>
    private void OnExportPdfWithSchedules(object sender, RoutedEventArgs e) =>
        SaveReport(Path.GetFileNameWithoutExtension(_document.FilePath ?? "Untitled") + ".pdf",
            "PDF document (*.pdf)|*.pdf", ".pdf", "PDF export failed", path => {
                // Materialised once, so the appendix and the count in the status message use the
                // same lists.
                var terminalLists = new TerminalListBuilder(_document.Project, _document.Nets).BuildAll().ToArray();
                var deviceSchedule = new DeviceScheduleBuilder(_document.Project).Build();
                ProjectPdfExporter.Export(
                    _document.Project, _document.Project.Pages, path, _document.CrossReferences,
                    new ScheduleAppendix(terminalLists, deviceSchedule, terminalLists));
                return $"Exported {path} — {_document.Project.Pages.Count} sheet(s), {terminalLists.Length} "
                       + $"terminal schedule(s) and plan(s), {deviceSchedule.Rows.Count} device(s)";
            });

    private void OnExportTerminalScheduleCsv(object sender, RoutedEventArgs e) =>
        SaveReport(ReportFileStem() + " - Terminal Schedule.csv", CsvFilter,
            ".csv", "Terminal schedule export failed", path => {
                // Each strip's row count is summed for the message; two strips with 10 and 14 rows
                // report "2 strip(s), 24 terminal(s)".
                var lists = new TerminalListBuilder(_document.Project, _document.Nets).BuildAll();
                TerminalScheduleCsvWriter.WriteFile(path, lists);
                return $"Exported terminal schedule — {lists.Count} strip(s), "
                       + $"{lists.Sum(strip => strip.Rows.Count)} terminal(s) — to {path}";
            });

    private void OnExportDeviceListCsv(object sender, RoutedEventArgs e) =>
        SaveReport(ReportFileStem() + " - Device List.csv", CsvFilter,
            ".csv", "Device list export failed", path => {
                var schedule = new DeviceScheduleBuilder(_document.Project).Build();
                DeviceScheduleCsvWriter.WriteDevicesFile(path, schedule);
                return $"Exported device list — {schedule.Rows.Count} device(s) — to {path}";
            });

    private void OnExportDeviceContactsCsv(object sender, RoutedEventArgs e) =>
        SaveReport(ReportFileStem() + " - Device Contacts.csv", CsvFilter,
            ".csv", "Device contacts export failed", path => {
                var schedule = new DeviceScheduleBuilder(_document.Project).Build();
                DeviceScheduleCsvWriter.WriteSlotsFile(path, schedule);
                // Spare contacts are totalled across all rows; devices with 2, 0 and 3 spare slots
                // report 5 spare contacts across 3 devices.
                return $"Exported spare-contacts file — {schedule.Rows.Sum(row => row.SpareSlotCount)} spare "
                       + $"contact(s) across {schedule.Rows.Count} device(s) — to {path}";
            });

    /// <summary>
    /// Shared by the report exports: ask for a path, run the writer, and show the string it returns
    /// in the status bar. Cancelling does nothing, and any exception from the writer becomes an
    /// error box captioned for that report.
    /// </summary>
    private void SaveReport(string suggestedName, string filter, string extension,
                                  string failureCaption, Func<string, string> write)
    {
        var dialog = new SaveFileDialog { Filter = filter, DefaultExt = extension, FileName = suggestedName };
        if (dialog.ShowDialog(this) != true)
            return;
        // The status bar is set only if `write` returns, so a failed export leaves the previous
        // message in place.
        try { StatusText.Text = write(dialog.FileName); }
        catch (Exception error) { MessageBox.Show(this, error.Message, failureCaption, MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    /// <summary>
    /// The project's own name first — the project title, where it has one, else
    /// the project file name. Sanitised for a filename component.
    /// </summary>
    private string ReportFileStem()
    {
        string stem = Sanitise(_document.Project.Metadata.Title);
        if (stem.Length == 0 && _document.FilePath is { } path)
            stem = Sanitise(Path.GetFileNameWithoutExtension(path));
        return stem.Length == 0 ? "Untitled" : stem;
    }

    private static string Sanitise(string text)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        // Each character the platform forbids in a file name becomes '_'; all other characters are
        // kept as they are.
        string cleaned = new(text.Select(ch => Array.IndexOf(invalid, ch) >= 0 ? '_' : ch).ToArray());
        return cleaned.Trim().TrimEnd('.', ' ');   // no trailing dot/space in a filename component
    }

    #endregion

    #region Ribbon
    //
    // Quick-access buttons, the File pill and four tabs (Home · Project · View · Help).

    private static readonly Brush RibbonGroupEdge = Frozen(225, 231, 236);

    /// <summary>
    /// Assigns the quick-access undo and redo buttons and, through the tab builders, the tool,
    /// paste and symbol-links buttons; the constructor relies on all of these existing before the
    /// first attach.
    /// </summary>
    private void BuildRibbon()
    {
        // The quick-access buttons call the same handlers as the keyboard shortcuts, passing fresh
        // event args that those handlers do not read.
        Ribbon.AddQuick(RibbonButton.Quick("save", "Save (Ctrl+S)", () => OnSave(this, new RoutedEventArgs())));
        UndoButton = RibbonButton.Quick("undo", "Undo (Ctrl+Z)", () => OnUndo(this, new RoutedEventArgs()));
        RedoButton = RibbonButton.Quick("redo", "Redo (Ctrl+Y)", () => OnRedo(this, new RoutedEventArgs()));
        Ribbon.AddQuick(UndoButton);
        Ribbon.AddQuick(RedoButton);
        Ribbon.SetFilePill(RibbonButton.FilePill(FileMenu()));

        BuildHomeTab(Ribbon.AddTab("Home"));
        BuildProjectTab(Ribbon.AddTab("Project"));
        BuildViewTab(Ribbon.AddTab("View"));
        BuildHelpTab(Ribbon.AddTab("Help"));

        // A palette pick counts as recent use, so the gallery follows it.
        _palette.SymbolChosen += definition =>
        {
            _recentSymbols.Touch(definition.Id.Value);
            RefreshSymbolGallery();
        };
        // Fills the gallery once at start-up, before any symbol has been picked.
        RefreshSymbolGallery();
    }

    /// <summary>
    /// Built once and handed to the File pill; every entry is a plain click handler that calls the
    /// same method as its ribbon or keyboard counterpart.
    /// </summary>
    private ContextMenu FileMenu()
    {
        var menu = new ContextMenu();
        menu.Items.Add(MenuEntry("_New Project", OnNew, "Ctrl+N"));
        menu.Items.Add(MenuEntry("_Open…", OnOpen, "Ctrl+O"));
        menu.Items.Add(new Separator());
        menu.Items.Add(MenuEntry("_Save", OnSave, "Ctrl+S"));
        menu.Items.Add(MenuEntry("Save _As…", OnSaveAs));
        menu.Items.Add(new Separator());
        menu.Items.Add(MenuEntry("Page Set_up…", OnPageSetup));
        menu.Items.Add(new Separator());
        menu.Items.Add(MenuEntry("Export _PDF…", OnExportPdf));
        menu.Items.Add(MenuEntry("Export PDF _with Schedules…", OnExportPdfWithSchedules));

        var reports = new MenuItem { Header = "Export _Reports" };
        reports.Items.Add(MenuEntry("_Terminal Schedule (CSV)…", OnExportTerminalScheduleCsv));
        reports.Items.Add(MenuEntry("_Device List (CSV)…", OnExportDeviceListCsv));
        reports.Items.Add(MenuEntry("Device _Contacts (CSV)…", OnExportDeviceContactsCsv));
        menu.Items.Add(reports);

        menu.Items.Add(new Separator());
        menu.Items.Add(MenuEntry("E_xit", OnExit));
        return menu;
    }

    /// <summary>
    /// `InputGestureText` only displays the shortcut; the key itself works through the window's
    /// command and key bindings.
    /// </summary>
    internal static MenuItem MenuEntry(string header, RoutedEventHandler click, string? gesture = null)
    {
        var item = new MenuItem { Header = header, InputGestureText = gesture ?? "" };
        item.Click += click;
        return item;
    }

    private void BuildHomeTab(RibbonTab home)
    {
        var clipboard = home.AddGroup("Clipboard");
        // Routed through `ApplicationCommands.Paste`, so a click and Ctrl+V both reach the one
        // command binding set up in the constructor.
        PasteButton = RibbonButton.Big("paste", "Paste",
            () => ApplicationCommands.Paste.Execute(null, this), "Paste (Ctrl+V)");
        clipboard.Add(PasteButton);
        clipboard.AddSmallColumn(new (string, string, Action, string?)[]
        {
            ("copy", "Copy", () => ApplicationCommands.Copy.Execute(null, this), "Copy (Ctrl+C)"),
            ("delete", "Delete", () => OnDelete(this, new RoutedEventArgs()), "Delete (Del)"),
        });

        // The check state always follows the active tool, whatever the click did.
        ToggleButton Tool(string icon, string text, RoutedEventHandler handler, string tip)
        {
            // The toggle's own action is a no-op; the real work is in the `Click` handler below.
            // Example: clicking Wire while wiring is already active makes the toggle uncheck
            // itself, then the handler re-activates wiring and `SyncToolButtons` checks it again.
            var button = RibbonButton.BigToggle(icon, text, () => { }, tip);
            button.Click += (_, _) =>
            {
                handler(this, new RoutedEventArgs());
                SyncToolButtons();
            };
            return button;
        }

        var tools = home.AddGroup("Tools");
        PointerButton = Tool("pointer", "Pointer", OnPointerTool, "Select and move (Esc from anywhere)");
        WireButton = Tool("wire", "Wire", OnWireTool, "Draw wires");
        TextButton = Tool("text", "Text", OnTextTool, "Place a free text note; edit its content in the properties panel");
        PageLinkButton = Tool("link", "Page Link", OnPageLinkTool, "Place a page connector; two with the same link id carry a net between sheets");
        LocationButton = Tool("location", "Location", OnLocationTool, "Draw a named location boundary (BASE PANEL, RM1, …)");
        tools.Add(PointerButton);
        tools.Add(WireButton);
        tools.Add(TextButton);
        tools.Add(PageLinkButton);
        tools.Add(LocationButton);
        // The canvas starts with the pointer tool active, so its button starts checked.
        PointerButton.IsChecked = true;

        var symbols = home.AddGroup("Symbols");
        _symbolGallery.VerticalAlignment = VerticalAlignment.Center;
        symbols.Add(_symbolGallery);

        var wire = home.AddGroup("Wire");
        // The picker's items are filled by `RefreshWireTypes` for each project, not here.
        _wireTypePicker.Width = 168;
        _wireTypePicker.FontSize = 11.5;
        _wireTypePicker.VerticalAlignment = VerticalAlignment.Center;
        _wireTypePicker.ToolTip = "What new wires are drawn as — the project's wire types, editable in Project ▸ Wire Numbers";
        // The picker has no visible label, so accessibility tools get this name instead.
        AutomationProperties.SetName(_wireTypePicker, "Default wire type");
        _wireTypePicker.SelectionChanged += OnWireTypePicked;
        wire.Add(_wireTypePicker);
    }

    private void BuildProjectTab(RibbonTab project)
    {
        var job = project.AddGroup("Job");
        // Each project-tab button passes fresh event args to the same handler a menu entry would
        // use.
        job.Add(RibbonButton.Big("schedule", "Device Schedule", () => OnDeviceSchedule(this, new RoutedEventArgs()), null));
        job.Add(RibbonButton.Big("check", "Check Project", () => OnCheckProject(this, new RoutedEventArgs()), null));

        var terminals = project.AddGroup("Terminals & Plugs");
        terminals.Add(RibbonButton.Big("strips", "Terminal Strips", () => OnTerminalStrips(this, new RoutedEventArgs()), null));
        terminals.Add(RibbonButton.Big("plug", "Plugs", () => OnPlugs(this, new RoutedEventArgs()), null));

        project.AddGroup("PLC").Add(
            RibbonButton.Big("plc", "PLC Configurator", () => OnPlcConfigurator(this, new RoutedEventArgs()), null));

        var numbering = project.AddGroup("Numbering");
        numbering.Add(RibbonButton.Big("wire-numbers", "Wire Numbers", () => OnWireNumbers(this, new RoutedEventArgs()), null));
        numbering.AddSmallColumn(new (string, string, Action, string?)[]
        {
            ("xref", "Cross-Ref Format", () => OnCrossRefFormat(this, new RoutedEventArgs()), null),
            ("xref", "Update Refs", () => OnRefreshDerived(this, new RoutedEventArgs()), "Update cross-references (F12)"),
        });

        var library = project.AddGroup("Library");
        library.Add(RibbonButton.Big("symbol-editor", "Symbol Editor", () => OnSymbolEditor(this, new RoutedEventArgs()), null));
        library.Add(RibbonButton.Big("revisions", "Revisions", () => OnRevisions(this, new RoutedEventArgs()), null));
    }

    private void BuildViewTab(RibbonTab view)
    {
        var zoom = view.AddGroup("Zoom");
        zoom.Add(RibbonButton.Big("zoom-fit", "Zoom to Fit", () => OnZoomFit(this, new RoutedEventArgs()), "Zoom to fit (Ctrl+0)"));
        zoom.Add(RibbonButton.Big("zoom-100", "Zoom 100%", () => OnZoom100(this, new RoutedEventArgs()), "Zoom 100% (Ctrl+1)"));

        var show = view.AddGroup("Show");
        // Its checked state is set in the constructor from the saved preference, after this
        // builder has run.
        SymbolLinksToggle = RibbonButton.BigToggle("linked-lines", "Linked-Item Lines",
            () => OnSymbolLinks(this, new RoutedEventArgs()),
            "Dashed chains joining the graphics of one device, plug pin or terminal");
        show.Add(SymbolLinksToggle);
        show.Add(RibbonButton.BigDropdown("panels", "Panels", _panelsMenu, "Where the Symbols and Properties panels sit"));

        view.AddGroup("Derived").Add(
            RibbonButton.Big("xref", "Update Cross-Refs", () => OnRefreshDerived(this, new RoutedEventArgs()), "Update cross-references (F12)"));
    }

    private void BuildHelpTab(RibbonTab help)
    {
        var group = help.AddGroup("Help");
        group.Add(RibbonButton.Big("how-to", "How To", () => OnHowTo(this, new RoutedEventArgs()), null));
        group.Add(RibbonButton.Big("update", "Check for Updates", () => OnUpdate(this, new RoutedEventArgs()), null));
        group.Add(RibbonButton.Big("about", "About", () => OnAbout(this, new RoutedEventArgs()), null));
    }

    /// <summary>
    /// The gallery shows the most recently used symbols that are still in the
    /// library; a click places one and moves it to the front.
    /// </summary>
    private void RefreshSymbolGallery()
    {
        // Rebuilt from scratch on every call; there is no diffing of the existing tiles.
        _symbolGallery.Children.Clear();
        // Lets each recent id be matched to its current definition after a library reload.
        var byId = _library.Symbols.ToDictionary(definition => definition.Id.Value);
        // Given the library's ids and the tile limit, the usage list decides which ids appear and
        // in what order.
        foreach (string id in _recentSymbols.GalleryIds(_library.Symbols.Select(s => s.Id.Value), GalleryCount))
        {
            // An id whose symbol is no longer in the library is skipped instead of shown as a
            // broken tile.
            if (!byId.TryGetValue(id, out var definition))
                continue;

            var content = new StackPanel { Width = 54, Margin = new Thickness(0, 5, 0, 2) };
            var thumbnail = SymbolThumbnail.Create(definition);
            thumbnail.Height = 30;
            content.Children.Add(thumbnail);
            content.Children.Add(new TextBlock
            {
                Text = definition.Name,
                FontSize = 9.5,
                Foreground = RibbonButton.QuietInk,
                TextAlignment = TextAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(1, 2, 1, 0),
            });

            var tile = new Button
            {
                Content = content,
                ToolTip = "Place " + definition.Name,
                Background = Brushes.Transparent,
                Margin = new Thickness(1, 0, 1, 0),
            };
            tile.Template = GalleryTileTemplate();
            // A click records the use, starts placing the symbol as a palette pick would, and
            // rebuilds the gallery so the symbol moves to the front.
            tile.Click += (_, _) =>
            {
                _recentSymbols.Touch(definition.Id.Value);
                OnPaletteSymbolChosen(definition);
                RefreshSymbolGallery();
            };
            AutomationProperties.SetName(tile, "Place " + definition.Name);
            _symbolGallery.Children.Add(tile);
        }
    }

    /// <summary>
    /// The first call builds the template and caches it in a static field; later calls return the
    /// cached one.
    /// </summary>
    private static ControlTemplate GalleryTileTemplate()
    {
        if (_galleryTemplate is not null)
            return _galleryTemplate;

        // The border is named "bd" so the hover trigger can set its brush by name.
        var border = new FrameworkElementFactory(typeof(Border), "bd");
        border.SetValue(Border.BackgroundProperty, Brushes.White);
        border.SetValue(Border.BorderBrushProperty, RibbonGroupEdge);
        border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

        var template = new ControlTemplate(typeof(Button)) { VisualTree = border };
        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        // Hovering over a tile swaps the border edge to the accent colour; the `Setter` targets
        // the named border.
        hover.Setters.Add(new Setter(Border.BorderBrushProperty, RibbonButton.Accent, "bd"));
        template.Triggers.Add(hover);

        _galleryTemplate = template;
        return template;
    }

    /// <summary>
    /// Frozen brushes can't be changed and can be shared, which fits a static field used by the
    /// gallery template.
    /// </summary>
    private static SolidColorBrush Frozen(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }

    #endregion

    /// <summary>
    /// Refills the picker with one swatch-and-name entry per project wire type, tagged with its id,
    /// and selects the entry matching the project's default.
    /// </summary>
    private void RefreshWireTypes()
    {
        // Clearing the items and setting `SelectedIndex` both raise `SelectionChanged`; this flag
        // makes `OnWireTypePicked` ignore them.
        _fillingWireTypes = true;
        _wireTypePicker.Items.Clear();
        foreach (var wireType in _document.Project.Settings.WireTypes)
        {
            var entry = new StackPanel { Orientation = Orientation.Horizontal };
            var swatch = new Border
            {
                Width = 14,
                Height = 6,
                CornerRadius = new CornerRadius(2),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0),
                Background = SwatchBrush(wireType.ColourHex),
            };
            entry.Children.Add(swatch);
            entry.Children.Add(
                new TextBlock { Text = $"{wireType.ColourName} — {wireType.Name}", FontSize = 11.5 });

            _wireTypePicker.Items.Add(new ComboBoxItem { Content = entry, Tag = wireType.Id });
            // If no wire type matches the default id, the picker is left with no selection after
            // the clear.
            if (wireType.Id == _document.Project.Settings.DefaultWireTypeId)
                _wireTypePicker.SelectedIndex = _wireTypePicker.Items.Count - 1;
        }
        _fillingWireTypes = false;
    }

    /// <summary>
    /// Handles a user pick only: the refill guard, an item that isn't a tagged `ComboBoxItem`, and
    /// re-picking the current default all return without a command.
    /// </summary>
    private void OnWireTypePicked(object sender, SelectionChangedEventArgs e)
    {
        if (_fillingWireTypes || _wireTypePicker.SelectedItem is not ComboBoxItem { Tag: string id })
            return;
        if (id == _document.Project.Settings.DefaultWireTypeId)
            return;
        // The remembered wire type for new wires lives in project settings, and
        // undo carries it back.
        _document.Stack.Execute(new UpdateWireTypesCommand(
            _document.Project.Settings.WireTypes.ToList(), id));
        StatusText.Text = "New wires now draw as the picked type. Wires already drawn keep theirs.";
    }

    /// <summary>
    /// Rebuilds the picker on each settings change, so it reflects the settings as they stand after
    /// that change.
    /// </summary>
    private void OnDocumentChangedForRibbon(Torlalia.Core.Events.DocumentChange change)
    {
        if (change is Torlalia.Core.Events.SettingsChanged)
            RefreshWireTypes();
    }

    /// <summary>
    /// Example: "#FF0000" gives a frozen red brush; a string that can't be parsed as a colour falls
    /// back to a grey brush instead of throwing.
    /// </summary>
    private static SolidColorBrush SwatchBrush(string hex)
    {
        try
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            brush.Freeze();
            return brush;
        }
        catch (FormatException) { return new SolidColorBrush(Colors.Gray); }
    }

    #region Symbols and window management

    private void OnDeviceSchedule(object sender, RoutedEventArgs e)
    {
        // Project windows all follow the same pattern: built on the current project, owned by this
        // window, reporting into the status bar, and tracked so a project swap closes them.
        var window = new DeviceScheduleWindow(_document) { Owner = this };
        window.StatusChanged += message => StatusText.Text = message;
        // Without tracking, this window would survive a project swap while still pointing at the
        // old project.
        _documentWindows.Track(window);
        window.Show();
    }

    private void OnRevisions(object sender, RoutedEventArgs e)
    {
        var window = new RevisionsWindow(_document) { Owner = this };   // revision history
        window.StatusChanged += message => StatusText.Text = message;
        _documentWindows.Track(window);
        window.Show();
    }

    private void OnPlcConfigurator(object sender, RoutedEventArgs e)
    {
        var window = new PlcConfiguratorWindow(_document) { Owner = this };
        window.StatusChanged += message => StatusText.Text = message;
        _documentWindows.Track(window);
        window.Show();
    }

    /// <summary>
    /// Opens a blank editor, like the palette's New Symbol request.
    /// </summary>
    private void OnSymbolEditor(object sender, RoutedEventArgs e) => OpenSymbolEditor(null, asCopy: false);

    /// <summary>
    /// Opens the symbol editor with the categories already in the library and
    /// the project's device classes, both collected when it opens.
    /// </summary>
    private void OpenSymbolEditor(Torlalia.Core.Symbols.SymbolDefinition? seed, bool asCopy)
    {
        // Categories are de-duplicated and sorted ordinally, so ["Motors", "Contacts", "Motors"]
        // becomes ["Contacts", "Motors"]; device-class keys are de-duplicated but keep their
        // project order. Both lists are taken when the editor opens, and the editor is not tracked
        // in `_documentWindows`.
        var editor = new SymbolEditorWindow(
            _library.Symbols.Select(symbol => symbol.Category).Distinct(StringComparer.Ordinal)
                .Order(StringComparer.Ordinal).ToList(),
            seed, asCopy,
            _document.Project.Settings.DeviceClasses.Select(deviceClass => deviceClass.Key)
                .Distinct(StringComparer.Ordinal).ToList()) { Owner = this };
        editor.StatusChanged += message => StatusText.Text = message;
        // Saving from the editor reloads the library and may offer to update the symbols already
        // placed in the project.
        editor.Saved += OnSymbolSaved;
        editor.Show();
    }

    private void OnSymbolSaved(SymbolDefinition definition)
    {
        // Reloaded from disk so the saved symbol shows up; the palette and gallery are handed the
        // new library straight away.
        _library = _library.Reload();
        _palette.Reload(_library);   // the new tile appears immediately
        RefreshSymbolGallery();
        PlcChannels.InvalidateLibraryFacts();   // a channel naming the new symbol's facts resolves now
        if (_library.Failures.Count > 0)
            StatusText.Text = $"Symbol library: {_library.Failures.Count} file(s) skipped — {_library.Failures[0]}";

        // A definition placed in the open project keeps the copy it was placed
        // with. Saving an edit to the library therefore never changes a drawing
        // on its own; offer to carry the new version in, as an undoable edit.
        if (_document.Project.EmbeddedSymbols.TryGetValue(definition.Id, out var placed)
            && placed.Version != definition.Version
            && MessageBox.Show(this,
                   $"{definition.Name} is placed in this project at version {placed.Version}. "
                   + $"Update the drawing to version {definition.Version}? Placed symbols keep their "
                   + "positions, links and bindings.",
                   "Update placed symbols", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            // Run through the undo stack, so the version update can be undone like any edit.
            _document.Stack.Execute(new UpdateEmbeddedSymbolCommand(definition));
            StatusText.Text = $"Updated {definition.Name} to version {definition.Version} in this project.";
        }
    }

    /// <summary>
    /// The same reload sequence as after a save, but with no project update, because placed copies
    /// are embedded in the project.
    /// </summary>
    private void OnSymbolDeleted(SymbolDefinition definition)
    {
        _library = _library.Reload();
        _palette.Reload(_library);
        RefreshSymbolGallery();
        PlcChannels.InvalidateLibraryFacts();   // a channel still naming it now flags a missing symbol
        StatusText.Text = $"Deleted {definition.Name} from your symbols. Drawings that place it are unchanged.";
    }

    #region Edit and View

    /// <summary>
    /// Guarded so Ctrl+Z on an empty stack does nothing; the same holds for redo below.
    /// </summary>
    private void OnUndo(object sender, RoutedEventArgs e)
    {
        if (_document.Stack.CanUndo) _document.Stack.Undo();
    }

    private void OnRedo(object sender, RoutedEventArgs e)
    {
        if (_document.Stack.CanRedo) _document.Stack.Redo();
    }

    private void OnDelete(object sender, RoutedEventArgs e) => DeleteSelection();

    /// <summary>
    /// Watches the whole window, but takes Delete only when keyboard focus is inside the canvas and
    /// the pointer tool is active, so Delete typed into a panel's text box still edits the text.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Delete on the drawing removes the selection while the pointer tool is on.
        if (e.Key == Key.Delete && Canvas.IsKeyboardFocusWithin && Canvas.Tools.Active is PointerTool)
        {
            DeleteSelection();
            // Marking the key handled stops it from also reaching the focused control.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Removes every selected element from the current page as one undo step.
    /// </summary>
    private void DeleteSelection()
    {
        // Nothing selected means no transaction, so no empty undo step is recorded.
        if (_document.Selection.Count == 0)
            return;
        // The undo label reads "Delete" for one element and, for three, "Delete 3 elements";
        // disposing the transaction closes it, so all the removals undo together.
        using (_document.Stack.BeginTransaction(
                   _document.Selection.Count == 1 ? "Delete" : $"Delete {_document.Selection.Count} elements"))
        {
            // A snapshot of the selection is iterated, so the loop doesn't depend on whether a
            // removal changes the live selection.
            foreach (var element in _document.Selection.ToList())
                _document.Stack.Execute(new RemoveElementCommand(_document.CurrentPage.Id, element));
        }
        // Runs after the transaction has closed, so the selection no longer refers to the removed
        // elements.
        _document.ClearSelection();
    }

    /// <summary>
    /// Remembered across restarts — rendering a dashed chain over every
    /// terminal and wire is not wanted by everyone.
    /// </summary>
    private void OnSymbolLinks(object sender, RoutedEventArgs e)
    {
        // Read after the toggle has already flipped its own state on the click.
        bool on = SymbolLinksToggle.IsChecked == true;
        Canvas.ShowSymbolLinks = on;
        // Persisted at once, so the choice holds on the next launch.
        _symbolLinks.Save(on);
        StatusText.Text = on
            ? "Linked-item lines on — dashed chains join the graphics of one device, plug pin or terminal."
            : "Linked-item lines off.";
    }

    private void OnZoomFit(object sender, RoutedEventArgs e) => Canvas.ZoomToFit();

    private void OnZoom100(object sender, RoutedEventArgs e) => Canvas.ZoomTo(1.0);

    #endregion

    #region Tool and panel window management

    private void OnPointerTool(object sender, RoutedEventArgs e) => Canvas.Tools.ReturnToPointer();
    private void OnWireTool(object sender, RoutedEventArgs e) => Canvas.Tools.Activate(_wireTool);
    /// <summary>
    /// Location, text and page-link tools are created fresh on each activation, unlike the shared
    /// wire tool.
    /// </summary>
    private void OnLocationTool(object sender, RoutedEventArgs e) => Canvas.Tools.Activate(new LocationTool());
    private void OnTextTool(object sender, RoutedEventArgs e) => Canvas.Tools.Activate(new Tools.TextTool());
    private void OnPageLinkTool(object sender, RoutedEventArgs e) => Canvas.Tools.Activate(new PageLinkTool());
    /// <summary>
    /// Each pick gets its own placing tool bound to the chosen definition.
    /// </summary>
    private void OnPaletteSymbolChosen(SymbolDefinition definition) =>
        Canvas.Tools.Activate(new PlaceSymbolTool(definition));

    /// <summary>
    /// Brings a hidden palette back to its default side, raises it if it floats,
    /// and puts the keyboard in its search box.
    /// </summary>
    private void FocusPaletteSearch()
    {
        // A hidden palette is first placed on its default side, so the search box can receive
        // focus.
        if (_docking.SideOf(PanelId.Palette) == PanelSide.Hidden)
            _docking.Place(PanelId.Palette, PanelLayout.DefaultSideOf(PanelId.Palette));
        // `FloatingWindow` yields null for a docked palette, in which case nothing needs raising.
        _docking.FloatingWindow(PanelId.Palette)?.Activate();
        _palette.FocusSearch();
    }

    #endregion

    #region Project-wide actions

    /// <summary>
    /// Rebuilds every derived display — cross-references, net labels,
    /// back-links and transforms. Renumbering lives in Project ▸ Wire
    /// Numbers, the deliberate project-level action.
    /// </summary>
    private void OnRefreshDerived(object sender, RoutedEventArgs e)
    {
        // Same action as F12 and the two Update buttons on the ribbon.
        Canvas.RefreshDerived();
    }

    /// <summary>
    /// One command walks the project's sheets and reports the problems it
    /// finds; choosing a finding shows its page and selects its element.
    /// </summary>
    private void OnCheckProject(object sender, RoutedEventArgs e)
    {
        // The callback handed to the window switches to the finding's page when that page exists,
        // then selects the element if the now-current page contains it, and finally returns the
        // keyboard to the canvas.
        var window = new CheckProjectWindow(_document, (pageId, elementId) =>
        {
            if (pageId is { } page && _document.Project.FindPage(page) is { } found)
                _document.ShowPage(found);
            // The element is looked up on the current page, which is the finding's page once
            // `ShowPage` has run.
            if (elementId is { } element && _document.CurrentPage.FindElement(element) is not null)
                _document.SetSelection(new[] { element });
            Canvas.Focus();
        }) { Owner = this };
        _documentWindows.Track(window);
        window.Show();
    }

    /// <summary>
    /// The standalone Terminal Strips window — run it side by side with the
    /// diagram and its edits apply live (<see cref="LiveTerminalConnectionSource"/>).
    /// Tracked with its connection source so a project swap reaps both.
    /// </summary>
    private void OnTerminalStrips(object sender, RoutedEventArgs e)
    {
        // The connection source is created per window and tracked alongside it, so both are closed
        // together on a project swap.
        var connections = new LiveTerminalConnectionSource(_document);
        var window = new TerminalStripsWindow(_document, connections) { Owner = this };
        window.StatusChanged += message => StatusText.Text = message;
        _documentWindows.Track(window, connections);
        window.Show();
    }

    private void OnPlugs(object sender, RoutedEventArgs e)
    {
        // Same open-and-track pattern as the other project windows, so a project swap closes it.
        var window = new PlugsWindow(_document) { Owner = this };
        window.StatusChanged += message => StatusText.Text = message;
        _documentWindows.Track(window);
        window.Show();
    }

    private void OnWireNumbers(object sender, RoutedEventArgs e)
    {
        // Wire numbering and wire-type editing happen in this window; the ribbon picker follows
        // any settings changes it makes through `OnDocumentChangedForRibbon`.
        var window = new WireNumbersWindow(_document) { Owner = this };
        window.StatusChanged += message => StatusText.Text = message;
        _documentWindows.Track(window);
        window.Show();
    }

    #endregion

    #endregion
}
