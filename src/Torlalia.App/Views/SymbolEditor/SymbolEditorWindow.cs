/*
 * Hosts a drawing surface, an inspector and a metadata form in one WPF window, and turns the drawn
 * draft plus the form fields into a symbol definition saved to the per-user symbol store. Surface
 * events and every field edit call Refresh, which recomputes the shown id and version, collects
 * blocking problems and quieter advisories, and enables Save only when no problem is left. Save
 * checks the problems again, builds the definition, asks before overwriting an existing file for a
 * symbol with no saved version, then writes it, raises Saved and refreshes. The id and the version
 * come from two fields that the seed sets at construction and every successful save updates.
 */
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Torlalia.App.Library;
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Symbols;
using Torlalia.Serialization;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// The symbol editor: an authoring surface for library symbols, saved to the per-user
/// symbol directory. The host window hands each saved definition to the library so the
/// palette can show it.
///
/// The surface edits its own <see cref="SymbolDraft"/>. Undo history is per-surface; the
/// main window's document undo is unreachable from here.
/// </summary>
public sealed class SymbolEditorWindow : Window
{
    /// <summary>
    /// Shared by every editor window: the rule colour for borders and the splitter, a muted colour
    /// for notes and status text, and a red used only for blocking problems.
    /// </summary>
    private static readonly Brush RuleBrush = Frozen(Color.FromRgb(208, 208, 208));
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(96, 100, 106));
    private static readonly Brush ProblemBrush = Frozen(Color.FromRgb(192, 57, 43));

    /// <summary>
    /// Freezing makes the brush immutable, so one static instance can be shared by all elements and
    /// threads without change tracking.
    /// </summary>
    private static Brush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Palette group names from the host; they fill the category combo, and Advisories compares the
    /// typed category against them.
    /// </summary>
    private readonly IReadOnlyList<string> _categories;
    /// <summary>
    /// Suggestions for the default class key combo; a null argument becomes an empty list.
    /// </summary>
    private readonly IReadOnlyList<string> _classKeys;
    private readonly SymbolEditorSurface _surface;
    private readonly SymbolInspector _inspector;
    /// <summary>
    /// Each drawing tool is created once for the life of the window; SyncTools finds the active one
    /// by reference, so a new instance would leave its button unchecked.
    /// </summary>
    private readonly LineTool _lineTool = new();
    private readonly RectTool _rectTool = new();
    private readonly CircleTool _circleTool = new();
    private readonly TextTool _textTool = new();
    private readonly PinTool _pinTool = new();
    private readonly AnchorTool _anchorTool = new();

    private readonly ToggleButton _selectButton = ToolButton("Select");
    private readonly ToggleButton _lineButton = ToolButton("Line");
    private readonly ToggleButton _rectButton = ToolButton("Rect");
    private readonly ToggleButton _circleButton = ToolButton("Circle");
    private readonly ToggleButton _textButton = ToolButton("Text");
    private readonly ToggleButton _pinButton = ToolButton("Pin");
    private readonly ToggleButton _anchorButton = ToolButton("Anchor");
    /// <summary>
    /// Chooses which anchor key the Anchor tool places; a selection change is pushed to the
    /// surface's AnchorKey.
    /// </summary>
    private readonly ComboBox _anchorKey = new() { Width = 110, Margin = new Thickness(4, 0, 0, 0) };
    private readonly Button _undoButton = new() { Content = " Undo " };
    private readonly Button _redoButton = new() { Content = " Redo " };

    private readonly TextBox _name = Field();
    private readonly ComboBox _category = new() { IsEditable = true, Margin = new Thickness(0, 0, 0, 6) };
    private readonly TextBox _standard = Field();
    private readonly ComboBox _classKey = new() { IsEditable = true, Margin = new Thickness(0, 0, 0, 6) };
    private readonly ComboBox _slotKind = new() { Margin = new Thickness(0, 0, 0, 6) };
    private readonly TextBox _keywords = Field();
    private readonly TextBlock _idText = new()
    {
        FontFamily = new FontFamily("Consolas, Courier New"),
        FontSize = PanelChrome.BodyFontSize,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 0, 0, 6),
    };
    private readonly TextBlock _versionText = PanelChrome.Note("");

    /// <summary>
    /// Rebuilt from scratch by ShowMessages on every refresh; the Messages property reads the text
    /// of its lines.
    /// </summary>
    private readonly StackPanel _messages = new() { Margin = new Thickness(10, 5, 10, 5) };
    /// <summary>
    /// Collapsed whenever the message list is empty, so the surface gets the space back.
    /// </summary>
    private readonly Border _messageBar;

    private readonly TextBlock _status = new()
    {
        Foreground = QuietBrush,
        Margin = new Thickness(10, 4, 10, 5),
        TextTrimming = TextTrimming.CharacterEllipsis,
    };
    private readonly Button _save = new() { Content = " Save to my symbols ", Padding = new Thickness(6, 3, 6, 3), Margin = new Thickness(0, 8, 0, 0) };
    private readonly TextBlock _cursorText = new() { Foreground = QuietBrush, Margin = new Thickness(10, 4, 10, 5) };
    private readonly TextBlock _zoomText = new() { Foreground = QuietBrush, Margin = new Thickness(10, 4, 10, 5) };
    /// <summary>
    /// A note shown above every other message; it is set only when editing a copy of a read-only
    /// library symbol and cleared by the first successful save.
    /// </summary>
    private string? _messagesHeader;

    /// <summary>
    /// Null for a new symbol, so the id follows the name as it is typed; once set, by the seed or
    /// by a save, the name no longer changes the id.
    /// </summary>
    private string? _fixedId;
    /// <summary>
    /// The version already on disk; 0 means nothing is saved under this id yet, which turns on the
    /// overwrite prompt in Save and makes the next save version 1.
    /// </summary>
    private int _baseVersion;

    public SymbolEditorWindow(
        IReadOnlyList<string> categories,
        SymbolDefinition? seed = null,
        bool seedIsReadOnlyLibrary = false,
        IReadOnlyList<string>? classKeys = null)
    {
        // Categories are required; class keys and the seed are optional.
        ArgumentNullException.ThrowIfNull(categories);
        _categories = categories;
        _classKeys = classKeys ?? [];
        // The surface owns the draft: a copy of the seed's drawing, or an empty draft for a new
        // symbol.
        _surface = new SymbolEditorSurface(seed is null ? SymbolDraft.Empty : SymbolDraft.Of(seed));
        // The inspector is built on the same surface, so both edit the one draft.
        _inspector = new SymbolInspector(_surface);

        Title = "Symbol Editor";
        Width = 1080;
        Height = 700;
        MinWidth = 780;
        MinHeight = 480;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // The scroll viewer caps the message area at 120 pixels, so a long list scrolls instead of
        // squeezing the drawing surface.
        _messageBar = new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Visibility = Visibility.Collapsed,
            Child = new ScrollViewer { MaxHeight = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _messages },
        };

        // SeedMetadata fills the fields before WireEvents attaches their handlers, so seeding
        // raises no refresh; the single explicit Refresh below then shows the seeded state.
        Content = BuildChrome();
        NameControls();
        SeedMetadata(seed, seedIsReadOnlyLibrary);
        WireEvents();

        // A shortcut for a command that is not there is a bug.
        InputBindings.Add(new KeyBinding(new RelayUiCommand(Undo), Key.Z, ModifierKeys.Control));
        InputBindings.Add(new KeyBinding(new RelayUiCommand(Redo), Key.Y, ModifierKeys.Control));
        InputBindings.Add(new KeyBinding(new RelayUiCommand(Save), Key.S, ModifierKeys.Control));
        // D0 is the zero on the main key row, so Ctrl+0 fits the drawing to the view, as the Fit
        // button does.
        InputBindings.Add(new KeyBinding(new RelayUiCommand(_surface.ZoomToFit), Key.D0, ModifierKeys.Control));

        // Events only report later changes, so the tool checks, undo buttons and messages are
        // brought in line once here.
        SyncTools();
        SyncHistory();
        Refresh();
        // Three opening lines: a copy of a shipped symbol, an edit of an existing user symbol with
        // its version, or a new symbol.
        Status(
            seedIsReadOnlyLibrary
                ? $"Editing a COPY of {seed?.Id.Value} — the shipped symbol is not changed."
                : seed is not null
                    ? $"Editing {seed.Id.Value} v{seed.Version}."
                    : "New symbol. Draw with the tools above; pins snap to the 2.5 mm grid.");
    }

    // ---- Test seams ----

    /// <summary>The surface — drawing, point/shape edit, zoom.</summary>
    public SymbolEditorSurface Surface => _surface;

    /// <summary>The inspector beside the surface.</summary>
    public SymbolInspector Inspector => _inspector;

    /// <summary>What the message area currently says, problems first, exposed on the window
    /// rather than reaching into the panel.</summary>
    public IReadOnlyList<string> Messages =>
        _messages.Children.OfType<TextBlock>().Select(line => line.Text).ToArray();

    /// <summary>Whether Save would write now — the test seam the same rule asks for, so a
    /// test never reaches for the Save button's <see cref="UIElement.IsEnabled"/>.</summary>
    public bool CanSave => _save.IsEnabled;

    /// <summary>Fires with every status line, so the host window can put it in its own bar.</summary>
    public event Action<string>? StatusChanged;

    /// <summary>
    /// Fires with the freshly written definition. The host window hands it to the library so
    /// the palette can show it.
    /// </summary>
    public event Action<SymbolDefinition>? Saved;

    // ---- Layout ----

    private UIElement BuildChrome()
    {
        // DockPanel lays out children in the order added: toolbar at the top, status line at the
        // bottom, then the message bar just above it, and the body, added last, fills what
        // remains.
        var dock = new DockPanel();

        var toolBar = new ToolBarTray();
        toolBar.ToolBars.Add(ToolStrip());
        DockPanel.SetDock(toolBar, Dock.Top);
        dock.Children.Add(toolBar);

        var statusLine = new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = StatusLine(),
        };
        DockPanel.SetDock(statusLine, Dock.Bottom);
        dock.Children.Add(statusLine);
        DockPanel.SetDock(_messageBar, Dock.Bottom);
        dock.Children.Add(_messageBar);

        dock.Children.Add(Body());
        return dock;
    }

    private ToolBar ToolStrip()
    {
        var strip = new ToolBar();
        // A ToggleButton flips its own IsChecked on every click; SyncTools, run on the surface's
        // ToolChanged, sets the checks back to match the surface's active tool.
        _selectButton.Click += (_, _) => _surface.ReturnToSelect();
        _lineButton.Click += (_, _) => _surface.Activate(_lineTool);
        _rectButton.Click += (_, _) => _surface.Activate(_rectTool);
        _circleButton.Click += (_, _) => _surface.Activate(_circleTool);
        _textButton.Click += (_, _) => _surface.Activate(_textTool);
        _pinButton.Click += (_, _) => _surface.Activate(_pinTool);
        _anchorButton.Click += (_, _) => _surface.Activate(_anchorTool);
        // This wording matches the artwork-text advisory in Advisories word for word; change both
        // together.
        _textButton.ToolTip =
            "Artwork text — the M in a motor. A device tag is not this; place an Anchor for that. "
            + "Artwork text does not rotate or mirror with the symbol — it is only translated, so "
            + "a letter that sits right at 0° can end up beside or across the body at 90°. §17.5 "
            + "keeps artwork text to rotation-symmetric bodies centred on the origin (a motor "
            + "circle, a lamp); on any other body, say it geometrically or put it in an attribute "
            + "slot.";
        foreach (var tool in new[] { _selectButton, _lineButton, _rectButton, _circleButton, _textButton, _pinButton, _anchorButton })
            strip.Items.Add(tool);
        // The anchor keys come from SymbolDrafting, and the first one is preselected.
        foreach (var key in SymbolDrafting.AnchorKeys)
            _anchorKey.Items.Add(key);
        _anchorKey.SelectedIndex = 0;
        // The handler is attached after the preselection above, so that first selection is not
        // pushed to the surface from here; a missing or non-string item falls back to "Tag".
        _anchorKey.SelectionChanged += (_, _) =>
        {
            _surface.AnchorKey = _anchorKey.SelectedItem as string ?? "Tag";
            _surface.Invalidate();
        };
        strip.Items.Add(_anchorKey);
        strip.Items.Add(new Separator());
        _undoButton.Click += (_, _) => Undo();
        _redoButton.Click += (_, _) => Redo();
        strip.Items.Add(_undoButton);
        strip.Items.Add(_redoButton);
        strip.Items.Add(new Separator());
        var fit = new Button { Content = " Fit " };
        fit.Click += (_, _) => _surface.ZoomToFit();
        strip.Items.Add(fit);
        return strip;
    }

    private UIElement StatusLine()
    {
        var line = new DockPanel();
        // Both labels dock right in the order added, so zoom sits at the far right, cursor to its
        // left, and the status text fills the rest and trims with an ellipsis.
        DockPanel.SetDock(_zoomText, Dock.Right);
        DockPanel.SetDock(_cursorText, Dock.Right);
        line.Children.Add(_zoomText);
        line.Children.Add(_cursorText);
        line.Children.Add(_status);
        return line;
    }

    private UIElement Body()
    {
        var grid = new Grid();
        // Three columns: the drawing surface takes all spare width but never under 320, a 4-pixel
        // splitter, and a 280-pixel metadata pane that can be dragged down to 200.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 320 });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280), MinWidth = 200 });

        var surfaceBorder = new Border
        {
            BorderBrush = RuleBrush,
            BorderThickness = new Thickness(0, 0, 1, 0),
            Child = _surface,
        };
        Grid.SetColumn(surfaceBorder, 0);
        grid.Children.Add(surfaceBorder);

        var splitter = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, Background = RuleBrush };
        Grid.SetColumn(splitter, 1);
        grid.Children.Add(splitter);

        var metadata = MetadataPane();
        Grid.SetColumn(metadata, 2);
        grid.Children.Add(metadata);
        return grid;
    }

    private UIElement MetadataPane()
    {
        var stack = new StackPanel { Margin = new Thickness(10, 0, 10, 10) };
        stack.Children.Add(PanelChrome.SectionHeader("Identity"));
        stack.Children.Add(PanelChrome.FieldLabel("Name"));
        stack.Children.Add(_name);
        stack.Children.Add(PanelChrome.FieldLabel("Symbol id"));
        stack.Children.Add(_idText);
        stack.Children.Add(PanelChrome.FieldLabel("Version"));
        stack.Children.Add(_versionText);

        stack.Children.Add(PanelChrome.SectionHeader("Classification"));
        stack.Children.Add(PanelChrome.FieldLabel("Category"));
        stack.Children.Add(_category);
        stack.Children.Add(PanelChrome.FieldLabel("Standard"));
        stack.Children.Add(_standard);
        stack.Children.Add(PanelChrome.FieldLabel("Default class key"));
        stack.Children.Add(_classKey);
        stack.Children.Add(PanelChrome.FieldLabel("Function slot kind"));
        stack.Children.Add(_slotKind);

        stack.Children.Add(PanelChrome.SectionHeader("Search"));
        stack.Children.Add(PanelChrome.FieldLabel("Keywords (comma separated)"));
        stack.Children.Add(_keywords);
        stack.Children.Add(PanelChrome.Note("Lowercased on save. Include the shape, the function and the tag letters a user might type."));

        // The inspector docks at the top and the Save footer at the bottom, both outside the
        // scroll viewer, so Save stays visible however long the field stack grows; the stack is
        // added last and fills the middle.
        var root = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
        DockPanel.SetDock(_inspector, Dock.Top);
        root.Children.Add(_inspector);

        var footer = new StackPanel { Margin = new Thickness(10, 0, 10, 6) };
        footer.Children.Add(_save);
        // The note shows the store directory as it reads when the pane is built.
        footer.Children.Add(PanelChrome.Note("Writes one library file into " + UserSymbolStore.Directory + "."));
        DockPanel.SetDock(footer, Dock.Bottom);
        root.Children.Add(footer);

        root.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = stack });
        return root;
    }

    /// <summary>
    /// These automation ids are the stable names that UI automation uses to find each control.
    /// </summary>
    private void NameControls()
    {
        AutomationProperties.SetAutomationId(_surface, "Surface");
        AutomationProperties.SetAutomationId(_inspector, "Inspector");
        AutomationProperties.SetAutomationId(_name, "Name");
        AutomationProperties.SetAutomationId(_category, "Category");
        AutomationProperties.SetAutomationId(_standard, "Standard");
        AutomationProperties.SetAutomationId(_classKey, "ClassKey");
        AutomationProperties.SetAutomationId(_slotKind, "FunctionSlotKind");
        AutomationProperties.SetAutomationId(_keywords, "Keywords");
        AutomationProperties.SetAutomationId(_anchorKey, "AnchorKey");
        AutomationProperties.SetAutomationId(_save, "Save");
        AutomationProperties.SetAutomationId(_undoButton, "Undo");
        AutomationProperties.SetAutomationId(_redoButton, "Redo");
        AutomationProperties.SetAutomationId(_selectButton, "Tool.Select");
        AutomationProperties.SetAutomationId(_lineButton, "Tool.Line");
        AutomationProperties.SetAutomationId(_rectButton, "Tool.Rect");
        AutomationProperties.SetAutomationId(_circleButton, "Tool.Circle");
        AutomationProperties.SetAutomationId(_textButton, "Tool.Text");
        AutomationProperties.SetAutomationId(_pinButton, "Tool.Pin");
        AutomationProperties.SetAutomationId(_anchorButton, "Tool.Anchor");
    }

    private void SeedMetadata(SymbolDefinition? seed, bool seedIsReadOnlyLibrary)
    {
        foreach (var category in _categories)
            _category.Items.Add(category);
        foreach (var key in _classKeys)
            _classKey.Items.Add(key);
        // Every FunctionSlotKind value is offered; the seed's value, or Other, is then selected by
        // equality.
        foreach (var kind in Enum.GetValues<FunctionSlotKind>())
            _slotKind.Items.Add(kind);

        _name.Text = seed?.Name ?? "";
        // Category falls back to the first host category, then to an empty string when the host
        // gave none.
        _category.Text = seed?.Category ?? _categories.FirstOrDefault() ?? "";
        _standard.Text = seed?.Standard ?? "IEC 60617";
        _classKey.Text = seed?.DefaultClassKey ?? "";
        _slotKind.SelectedItem = seed?.FunctionSlotKind ?? FunctionSlotKind.Other;
        _keywords.Text = seed is null ? "" : string.Join(", ", seed.Keywords);

        // Three cases: a read-only seed gets a user-copy id, version 0 and an explanatory header;
        // an editable seed keeps its id and version; no seed leaves the id null and the version 0,
        // so the id derives from the name.
        if (seed is not null && seedIsReadOnlyLibrary)
        {
            _fixedId = SymbolIdNaming.ToUserCopy(seed.Id.Value);
            _baseVersion = 0; // a copy starts at version 1 like any new symbol
            _messagesHeader = $"Copy of {seed.Id.Value}. Saving creates {_fixedId} in your own library; " +
                              "the shipped symbol is not changed.";
        }
        else if (seed is not null)
        {
            _fixedId = seed.Id.Value;
            _baseVersion = seed.Version;
        }
    }

    private void WireEvents()
    {
        // Draft edits, status text, tool switches and history changes on the surface each drive
        // the matching update in the window.
        _surface.DraftChanged += Refresh;
        _surface.StatusChanged += Status;
        _surface.ToolChanged += SyncTools;
        _surface.History.Changed += SyncHistory;
        _surface.CursorMoved += at =>
        {
            // Cursor position is shown in millimetres to one decimal, for example "X 12.5  Y -5.0
            // mm".
            _cursorText.Text = $"X {at.X:0.0}  Y {at.Y:0.0} mm";
        };
        _surface.ViewChanged += () =>
        {
            // Zoom is shown as a whole percentage, so a zoom of 1.25 reads "125%".
            _zoomText.Text = $"{_surface.Zoom * 100:0}%";
        };

        // Every metadata edit refreshes, because the id, the problems and the advisories all
        // depend on these fields.
        _name.TextChanged += (_, _) => Refresh();
        _standard.TextChanged += (_, _) => Refresh();
        _keywords.TextChanged += (_, _) => Refresh();
        _category.SelectionChanged += (_, _) => Refresh();
        // SelectionChanged covers picks from the list; typed text in the editable combos is caught
        // by the handlers below.
        _classKey.SelectionChanged += (_, _) => Refresh();
        _slotKind.SelectionChanged += (_, _) => Refresh();
        // Editable combos expose their text through their template, not a TextChanged on the
        // ComboBox itself — reading the obvious event would leave the Id stale while typing.
        _category.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, _) => Refresh()));
        _classKey.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, _) => Refresh()));
        _save.Click += (_, _) => Save();

        // Fitting and focusing wait for Loaded, when the window has been laid out; focus puts
        // keyboard input on the surface.
        Loaded += (_, _) =>
        {
            _surface.ZoomToFit();
            _surface.Focus();
        };
    }

    // ---- Actions ----

    /// <summary>Undo the last change. Public so a test drives it without the keyboard.</summary>
    public void Undo()
    {
        // The button state and tooltips are updated straight after the undo.
        _surface.Undo();
        SyncHistory();
    }

    /// <summary>Redo the last undone change.</summary>
    public void Redo()
    {
        _surface.Redo();
        SyncHistory();
    }

    private void SyncTools()
    {
        // Select is matched by type rather than by reference, because the window holds no instance
        // of it; the surface returns to it through ReturnToSelect.
        _selectButton.IsChecked = _surface.ActiveTool is SelectTool;
        _lineButton.IsChecked = ReferenceEquals(_surface.ActiveTool, _lineTool);
        _rectButton.IsChecked = ReferenceEquals(_surface.ActiveTool, _rectTool);
        _circleButton.IsChecked = ReferenceEquals(_surface.ActiveTool, _circleTool);
        _textButton.IsChecked = ReferenceEquals(_surface.ActiveTool, _textTool);
        _pinButton.IsChecked = ReferenceEquals(_surface.ActiveTool, _pinTool);
        _anchorButton.IsChecked = ReferenceEquals(_surface.ActiveTool, _anchorTool);
    }

    private void SyncHistory()
    {
        _undoButton.IsEnabled = _surface.History.CanUndo;
        _redoButton.IsEnabled = _surface.History.CanRedo;
        // A label yields a tooltip such as "Undo Move (Ctrl+Z)" when the label is "Move"; with no
        // label the button explains that nothing is there.
        _undoButton.ToolTip = _surface.History.UndoLabel is { } u ? $"Undo {u} (Ctrl+Z)" : "Nothing to undo";
        _redoButton.ToolTip = _surface.History.RedoLabel is { } r ? $"Redo {r} (Ctrl+Y)" : "Nothing to redo";
    }

    /// <summary>
    /// The id the file will carry: the fixed one for an existing symbol, else derived from
    /// the name the same way the catalogue derives a model id (library rule 7).
    /// </summary>
    public string CurrentId() => _fixedId ?? SymbolIdNaming.FromName(_name.Text);

    /// <summary>
    /// Splits on commas, trims, drops empty entries, lowercases with the invariant culture and
    /// keeps the first of any duplicate, so " Motor, motor ,,M " becomes "motor" and "m".
    /// </summary>
    private IReadOnlyList<string> ParsedKeywords()
    {
        var words = new List<string>();
        foreach (var raw in _keywords.Text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var word = raw.ToLowerInvariant();
            if (!words.Contains(word, StringComparer.Ordinal))
                words.Add(word);
        }
        return words;
    }

    /// <summary>
    /// The definition the surface plus the metadata would save, or <c>null</c> when the
    /// surface has nothing to bound — the definition constructor refuses an empty one,
    /// and "Save" with nothing drawn is a state the editor reaches before any drawing
    /// exists.
    /// </summary>
    public SymbolDefinition? BuildDefinition()
    {
        // Returns null when nothing is drawn or the id is not well formed; Problems reports both
        // cases in words.
        var draft = _surface.Draft;
        if (SymbolBounds.BoundsOf(draft.Graphics, draft.Pins) is not { } bounds)
            return null;
        var id = CurrentId();
        if (!SymbolIdNaming.IsWellFormed(id))
            return null;
        // A new symbol or copy writes version 1; a seed at version 3 writes version 4.
        int version = _baseVersion + 1;
        // Text fields are trimmed, and ToArray copies the draft's lists, so later drawing does not
        // change a definition already built.
        return new SymbolDefinition(
            new SymbolDefId(id),
            version,
            _name.Text.Trim(),
            _category.Text.Trim(),
            _standard.Text.Trim(),
            _classKey.Text.Trim(),
            ParsedKeywords(),
            bounds,
            draft.Graphics.ToArray(),
            draft.Pins.ToArray(),
            draft.Slots.ToArray(),
            _slotKind.SelectedItem is FunctionSlotKind kind ? kind : FunctionSlotKind.Other);
    }

    /// <summary>
    /// The problems that would make the file unreadable or unusable — these block Save,
    /// shown above the fields with wording that names the failure and the measured value.
    /// </summary>
    private List<string> Problems()
    {
        // Checks run in order: bounds first, then the name and id, then the built definition's own
        // validation.
        var problems = new List<string>();
        var draft = _surface.Draft;
        if (SymbolBounds.BoundsOf(draft.Graphics, draft.Pins) is null)
            problems.Add("Nothing drawn yet — a symbol needs at least one stroke or pin before it has bounds.");
        // With a fixed id, an empty name is still reported, yet the definition builds from that
        // id, so its validation messages can appear alongside.
        if (_name.Text.Trim().Length == 0)
            problems.Add("Give the symbol a name — the name is what the palette shows and what the id derives from.");
        else if (!SymbolIdNaming.IsWellFormed(CurrentId()))
            problems.Add("The name needs at least one letter or digit — the file is named after the id derived from it.");
        // Validation of the built definition runs only when the two earlier checks let it build.
        // Without a definition these problems cannot exist, so nothing is doubled. The base grid is
        // the grid that the new-symbol status line tells the user pins snap to.
        if (BuildDefinition() is { } definition)
            problems.AddRange(definition.Validate(SymbolDrafting.BaseGridMm));
        return problems;
    }

    /// <summary>
    /// Advice, shown quietly above the fields, after the blocking problems. Saving a symbol
    /// with no pins is legal; a tag that has no anchor to print at is worth saying.
    /// </summary>
    private List<string> Advisories()
    {
        // None of these block Save; they are shown in the muted colour after the problems.
        var advice = new List<string>();
        if (_surface.Draft.HasArtworkText)
            advice.Add(
                "Artwork text does not rotate or mirror with the symbol — it is only translated, so "
                + "a letter that sits right at 0° can end up beside or across the body at 90°. §17.5 "
                + "keeps artwork text to rotation-symmetric bodies centred on the origin (a motor "
                + "circle, a lamp); on any other body, say it geometrically or put it in an attribute "
                + "slot.");
        if (_surface.Draft.Pins.Count == 0)
            advice.Add("No pins yet — a symbol with no connection points can be placed but never wired.");
        // The check looks for a slot keyed "Tag", the fallback anchor key used by the toolbar
        // combo.
        if (!_surface.Draft.HasSlot("Tag"))
            advice.Add("No Tag anchor — §10 expects every symbol to carry one, or its device tag has nowhere to print.");
        // An empty category always draws advice; an unknown one draws it only when the host
        // supplied categories to compare against.
        var category = _category.Text.Trim();
        if (category.Length == 0)
            advice.Add("No category — the palette will group this symbol on its own.");
        else if (_categories.Count > 0 && !_categories.Contains(category, StringComparer.Ordinal))
            advice.Add($"'{category}' is not one of the library's palette groups, so this symbol gets a group of its own.");
        if (_classKey.Text.Trim().Length == 0)
            advice.Add("No default class key — placing this symbol will not propose a device tag.");
        return advice;
    }

    private void Refresh()
    {
        // An empty id, such as one derived from a blank name, is shown as a muted placeholder
        // instead.
        var id = CurrentId();
        _idText.Text = id.Length == 0 ? "(derived from the name)" : id;
        _idText.Foreground = id.Length == 0 ? QuietBrush : Brushes.Black;
        // Version text for base 0 promises version 1; for base 3 it reads "3 on disk; saving
        // writes 4."
        _versionText.Text = _baseVersion == 0
            ? "1 — this will be the first saved version."
            : $"{_baseVersion} on disk; saving writes {_baseVersion + 1}.";
        var problems = Problems();
        // Save is enabled exactly when the problem list is empty, and CanSave reports this same
        // state.
        _save.IsEnabled = problems.Count == 0;
        ShowMessages(problems, Advisories());
    }

    private void ShowMessages(IReadOnlyList<string> problems, IReadOnlyList<string> advisories)
    {
        // The header comes first in the muted colour, then problems in red, then advice; each
        // problem and advisory line is prefixed with a bullet.
        _messages.Children.Clear();
        if (_messagesHeader is { } header)
            _messages.Children.Add(Line(header, QuietBrush));
        foreach (var problem in problems)
            _messages.Children.Add(Line("• " + problem, ProblemBrush));
        foreach (var message in advisories)
            _messages.Children.Add(Line("• " + message, QuietBrush));
        _messageBar.Visibility = _messages.Children.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    private static TextBlock Line(string text, Brush brush) => new()
    {
        Text = text,
        Foreground = brush,
        FontSize = PanelChrome.BodyFontSize,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 0, 0, 2),
    };

    /// <summary>Save to the per-user directory. Public so a test saves without a dialog.</summary>
    public void Save()
    {
        // Problems are checked again here because Ctrl+S and the public Save call reach this
        // method without going through the Save button's enabled state.
        var problems = Problems();
        if (problems.Count > 0)
        {
            ShowMessages(problems, Advisories());
            Status("Cannot save yet — the listed problems would make the file unreadable.");
            return;
        }
        var definition = BuildDefinition();
        if (definition is null)
        {
            Status("Cannot save yet — nothing drawn.");
            return;
        }
        // The prompt runs only while no version is saved under this id, that is for new symbols
        // and copies; once saved, later saves overwrite their own file without asking.
        if (_baseVersion == 0 && UserSymbolStore.Holds(definition.Id))
        {
            if (MessageBox.Show(
                    this,
                    $"{definition.Id.Value} already exists in your symbols folder. Overwrite it?",
                    "Symbol already exists",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                Status("Save cancelled — rename the symbol to save it alongside the existing one.");
                return;
            }
        }
        string path;
        try
        {
            // Only the four listed exception types are turned into a message; any other propagates
            // to the caller.
            path = UserSymbolStore.Save(definition);
        }
        catch (Exception exception) when (
            exception is ProjectFormatException or IOException or UnauthorizedAccessException or ArgumentException)
        {
            // On failure the problem list is replaced by the single write error; the header and
            // advisories are kept.
            ShowMessages([$"Could not write the symbol: {exception.Message}"], Advisories());
            Status("Save failed — see the message below.");
            return;
        }
        _fixedId = definition.Id.Value; // after the first save the id is fixed (library rule 7)
        // The written version becomes the base, so the next save writes one higher and skips the
        // overwrite prompt.
        _baseVersion = definition.Version;
        // The copy now exists under its own id, so the copy header no longer applies.
        _messagesHeader = null;
        // Listeners receive the definition before Refresh redraws the id and version text.
        Saved?.Invoke(definition);
        Refresh();
        Status("Saved " + path);
    }

    /// <summary>
    /// Updates the window's own status line and forwards the same text to the host through
    /// StatusChanged.
    /// </summary>
    private void Status(string message)
    {
        _status.Text = message;
        StatusChanged?.Invoke(message);
    }

    /// <summary>
    /// The spaces pad the caption inside the button.
    /// </summary>
    private static ToggleButton ToolButton(string caption) => new() { Content = " " + caption + " " };

    private static TextBox Field() => new() { Padding = new Thickness(2, 1, 2, 1), Margin = new Thickness(0, 0, 0, 6) };
}
