using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Torlalia.App.Library;
using Torlalia.Core;
using Torlalia.Core.Symbols;

namespace Torlalia.App.Views.Palette;

/// <summary>
/// The left-hand symbol palette: a search box above a scrollable stack of groups, the user symbols
/// first and the built-in library beneath grouped by category. Selecting a symbol raises
/// <see cref="SymbolChosen"/>, which arms the canvas to stamp it as a component.
/// </summary>
/// <remarks>
/// <para>
/// The panel is handed a flat list of <see cref="SymbolDefinition"/> plus the ids of the user's own
/// symbols. It knows nothing about JSON, files or the core built-ins directly. The one collaborator
/// it owns beyond WPF is the per-user <see cref="UserSymbolPreferences"/> sidecar: favourites,
/// recents, category order and which categories are open. It is loaded in <see cref="Load(SymbolLibrary)"/>
/// when no host installed another.
/// </para>
/// <para>
/// Each section is a collapsible <see cref="Expander"/> holding one <see cref="ListBox"/>. The
/// Expander's own header template draws the chevron and owns the toggle.
/// </para>
/// <para>
/// <b>Search.</b> The header search filters this panel's own symbol list. A query that matches
/// nothing tells you so rather than showing an empty box.
/// </para>
/// </remarks>
public sealed class PalettePanel : UserControl
{
    private readonly TextBlock _searchHint;
    private readonly ScrollViewer _body;
    private readonly TextBox _search = new();
    private readonly StackPanel _groups = new();
    private readonly List<ListBox> _lists = [];
    private readonly HashSet<string> _collapsed = new(StringComparer.Ordinal);
    private readonly HashSet<string> _openCategories = new(StringComparer.Ordinal);
    private readonly List<string> _categories = [];
    private readonly PaletteContextMenu _menu = new();
    private string? _userDirectory;
    private UserSymbolPreferences? _preferences;
    private IReadOnlyList<SymbolDefinition> _symbols = Array.Empty<SymbolDefinition>();
    private IReadOnlySet<SymbolDefId> _userSymbolIds = new HashSet<SymbolDefId>();
    private bool _syncingSelection; // re-entrancy guard: selecting in one list clears the others
    private bool _refreshQueued;    // one deferred rebuild at a time, after the list's own event returns

    /// <summary>The symbol chosen from the palette (Click-to-Place source).</summary>
    public event Action<SymbolDefinition>? SymbolChosen;

    /// <summary>Add a new symbol of your own. The host decides how to make and save it.</summary>
    public event Action? NewSymbolRequested
    {
        add => _menu.NewSymbolRequested += value;
        remove => _menu.NewSymbolRequested -= value;
    }

    /// <summary>Edit a symbol of your own in the composer.</summary>
    public event Action<SymbolDefinition>? EditSymbolRequested
    {
        add => _menu.EditSymbolRequested += value;
        remove => _menu.EditSymbolRequested -= value;
    }

    /// <summary>Start a new symbol from an existing one.</summary>
    public event Action<SymbolDefinition>? NewFromSymbolRequested
    {
        add => _menu.NewFromSymbolRequested += value;
        remove => _menu.NewFromSymbolRequested -= value;
    }

    /// <summary>Raised after a user symbol's file is removed. The host should reload the palette.</summary>
    public event Action<SymbolDefinition>? SymbolDeleted;

    /// <summary>
    /// The palette's own favourite/recent preferences. Installed by the host once its library is
    /// loaded; until then <see cref="Load(SymbolLibrary)"/> reads the sidecar itself so the panel is
    /// never without one.
    /// </summary>
    public UserSymbolPreferences? Preferences
    {
        get => _preferences;
        set
        {
            _preferences = value;
            // Rebuild at once so favourites, recents and category order take effect with the new
            // preferences. Setting null falls back to the in-memory open-category set.
            Rebuild();
        }
    }

    /// <summary>
    /// Confirms deleting a user symbol. Injectable so the panel stays testable without a dialog;
    /// defaults to a two-button message box.
    /// </summary>
    public Func<SymbolDefinition, bool> ConfirmDelete { get; set; }

    /// <summary>Reports a failed deletion. Defaults to a message box.</summary>
    public Action<string> ReportProblem { get; set; }

    /// <summary>
    /// The palette's context menu, exposed for hosting and tests. WPF offers no way to ask a
    /// <see cref="ContextMenu"/> its own items, so the commands are reached through here.
    /// </summary>
    public PaletteContextMenu ContextMenuModel => _menu;

    public PalettePanel()
    {
        // Confirmation and reporting default to real dialogs, so the tests can replace them.
        ConfirmDelete = AskInAMessageBox;
        ReportProblem = SayInAMessageBox;

        _searchHint = PanelChrome.Note("Search symbols (Ctrl+E)");
        _searchHint.Margin = new Thickness(5, 0, 5, 0);
        _searchHint.VerticalAlignment = VerticalAlignment.Center;
        _searchHint.IsHitTestVisible = false;
        _searchHint.TextWrapping = TextWrapping.NoWrap;

        _search.FontSize = PanelChrome.BodyFontSize;
        _search.Padding = new Thickness(2, 2, 2, 2);
        _search.TextChanged += (_, _) => Rebuild();
        _search.PreviewKeyDown += OnSearchKey;
        AutomationProperties.SetName(_search, "Search symbols");

        var header = PanelChrome.SectionHeader("Symbols");
        header.Margin = new Thickness(0, 0, 0, 5);

        // The hint sits on top of the box so clicking it drops the caret in, with no gap to miss.
        var searchBox = new Grid();
        searchBox.Children.Add(_search);
        searchBox.Children.Add(_searchHint);

        var chrome = new StackPanel { Margin = new Thickness(8, 8, 8, 6) };
        chrome.Children.Add(header);
        chrome.Children.Add(searchBox);

        _body = new ScrollViewer
        {
            // One horizontal scroller would drag every ListBox in the panel sideways with it.
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(8, 0, 4, 8),
            Content = _groups,
            // The panel owns right-click here: the commands belong to the symbol or category under the pointer.
            ContextMenu = _menu.Menu,
        };
        // Handle the wheel ourselves and scroll the system's wheel line count (at least one) of the
        // control's own lines per notch.
        _body.PreviewMouseWheel += (_, e) =>
        {
            // Leave the wheel alone if something inside has already handled it.
            if (e.Handled) return;
            e.Handled = true;
            // WheelScrollLines can be 0 or -1 (page scrolling); either way at least one line
            // moves.
            var lines = Math.Max(1, SystemParameters.WheelScrollLines);
            for (var i = 0; i < lines; i++)
            {
                // Any positive delta scrolls one notch's worth no matter how large, so
                // high-resolution wheels scroll as fast as notched ones.
                if (e.Delta > 0) _body.LineUp(); else _body.LineDown();
            }
        };

        var root = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(chrome, Dock.Top);
        root.Children.Add(chrome);
        root.Children.Add(_body);
        Content = root;
        // Retarget the menu before it opens.
        ContextMenuOpening += OnContextMenuOpening;
        _menu.DeleteSymbolRequested += DeleteUserSymbol;
        _menu.FavouriteToggleRequested += ToggleFavourite;
        _menu.MoveCategoryUpRequested += category => MoveCategory(category, -1);
        _menu.MoveCategoryDownRequested += category => MoveCategory(category, 1);
        _menu.ResetCategoryOrderRequested += ResetCategoryOrder;
    }

    private bool AskInAMessageBox(SymbolDefinition symbol)
    {
        // The prompt says where the file is; UserSymbolStore.Delete resolves the directory the
        // same way when the real delete runs.
        var prompt = UserSymbolDeletion.Prompt(symbol, _userDirectory);
        var owner = Window.GetWindow(this);
        // A default of No makes Enter keep the file. The dialog has an owner only when the panel
        // sits inside a window.
        return (owner is null
            ? MessageBox.Show(prompt, "Delete symbol", MessageBoxButton.YesNo,
                              MessageBoxImage.Warning, MessageBoxResult.No)
            : MessageBox.Show(owner, prompt, "Delete symbol", MessageBoxButton.YesNo,
                              MessageBoxImage.Warning, MessageBoxResult.No)) == MessageBoxResult.Yes;
    }

    private void SayInAMessageBox(string message)
    {
        var owner = Window.GetWindow(this);
        _ = owner is null
            ? MessageBox.Show(message, "Delete symbol", MessageBoxButton.OK, MessageBoxImage.Warning)
            : MessageBox.Show(owner, message, "Delete symbol", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    /// <summary>Point the menu at whatever the pointer is over, before <see cref="ContextMenu"/> is read.</summary>
    private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        => PointMenuAt(e.OriginalSource as DependencyObject);

    /// <summary>
    /// Point the menu at whatever the pointer or focus is over, before WPF reads it.
    /// </summary>
    /// <remarks>
    /// Called from <see cref="ContextMenuOpening"/> on a right-click and from the preview events
    /// below for the keyboard. A category header targets the category commands; anything else
    /// targets the symbol under it, if any.
    /// </remarks>
    private void PointMenuAt(DependencyObject? source)
    {
        var category = PaletteContextMenu.CategoryUnder(source);
        if (category is not null)
        {
            // IndexOf returns -1 when the category is not in the list on screen; then both moves
            // are off.
            var index = _categories.IndexOf(category);
            _menu.SetCategoryTarget(category,
                canMoveUp: index > 0,
                canMoveDown: index >= 0 && index < _categories.Count - 1,
                hasCustomOrder: _preferences?.CategoryOrder is { Count: > 0 });
            return;
        }

        var symbol = PaletteContextMenu.SymbolUnder(source);
        _menu.SetTarget(symbol,
            isUserSymbol: symbol is not null && _userSymbolIds.Contains(symbol.Id),
            isFavourite: symbol is not null && _preferences?.IsFavourite(symbol.Id) == true);
    }

    private void ToggleFavourite(SymbolDefinition symbol)
    {
        if (_preferences is null) return;
        _preferences.ToggleFavourite(symbol.Id);
        RefreshInPlace();
    }

    /// <summary>
    /// Exchange a category with its neighbour. One swap per command so the menu's
    /// enabled state is recomputed against the order that is actually on screen afterwards.
    /// </summary>
    private void MoveCategory(string category, int delta)
    {
        var preferences = _preferences;
        if (preferences is null) return;
        var index = _categories.IndexOf(category);
        var target = index + delta;
        // Ignore a category that is no longer shown and any move past either end.
        if (index < 0 || target < 0 || target >= _categories.Count) return;

        // Store the whole order as shown, so categories without a stored position are fixed in
        // place as well.
        var order = new List<string>(_categories);
        (order[index], order[target]) = (order[target], order[index]);
        // A refresh only when the preferences report a change.
        if (preferences.SetCategoryOrder(order)) RefreshInPlace();
    }

    private void ResetCategoryOrder()
    {
        if (_preferences?.ResetCategoryOrder() == true) RefreshInPlace();
    }

    /// <summary>Delete the right-clicked user symbol after confirmation, then tell the host.</summary>
    private void DeleteUserSymbol(SymbolDefinition symbol)
    {
        // Checked here too, because the menu target could be stale once a reload has run.
        if (!_userSymbolIds.Contains(symbol.Id)) return; // built-ins carry no delete command

        if (!ConfirmDelete(symbol)) return;

        try
        {
            // On failure the preferences and the host stay as they were; only these three
            // exception types are reported, and anything else propagates.
            UserSymbolStore.Delete(symbol.Id, _userDirectory);
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or ArgumentException)
        {
            ReportProblem($"Could not delete {symbol.Name}: {ex.Message}");
            return;
        }

        // Drop the symbol from the preferences so no dead entry lingers in favourites or recents.
        _preferences?.Forget(symbol.Id);

        SymbolDeleted?.Invoke(symbol);
    }

    /// <summary>Rebuild this palette from what it already holds, keeping scroll place and selection.</summary>
    private void RefreshInPlace() => Reload(_symbols, _userSymbolIds, _userDirectory);

    /// <summary>
    /// Rebuild once the current event has finished. A row's own selection change raises
    /// <see cref="SymbolChosen"/>; rebuilding its list inside that event would pull the list out from
    /// under itself. Deferred to <c>Background</c>.
    /// </summary>
    private void QueueRefresh()
    {
        // Many picks before the dispatcher runs collapse into one rebuild.
        if (_refreshQueued) return;
        _refreshQueued = true;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            // Clear the flag before the rebuild so a pick made during it can queue the next one.
            _refreshQueued = false;
            RefreshInPlace();
        });
    }

    /// <summary>
    /// Replace the palette contents with a fresh list, keeping the scroll offset and the selected row.
    /// </summary>
    public void Reload(IReadOnlyList<SymbolDefinition> symbols,
                       IReadOnlySet<SymbolDefId>? userSymbolIds = null,
                       string? userDirectory = null)
    {
        ArgumentNullException.ThrowIfNull(symbols);
        // Drop thumbnail-cache entries for any user symbol before the rebuild so a re-saved symbol
        // re-renders from its new geometry rather than a stale bitmap.
        foreach (var staleId in _userSymbolIds) SymbolThumbnail.Forget(staleId);
        if (userSymbolIds is not null)
            foreach (var staleId in userSymbolIds) SymbolThumbnail.Forget(staleId);
        // A refresh is not a reselect: hold the list where it was.
        var offset = _body.VerticalOffset;
        // Read the selection before Rebuild, because Rebuild clears _lists and every ListBox it
        // replaces.
        var highlight = SelectedRow();

        _symbols = symbols;
        _userSymbolIds = userSymbolIds ?? new HashSet<SymbolDefId>();
        // A null directory keeps the one already known, so RefreshInPlace and the host's later
        // reloads never lose the location used for deletes.
        _userDirectory = userDirectory ?? _userDirectory;
        Rebuild();

        Reselect(highlight);
        // Lay out first: until the new groups are measured the extent is too short, and an offset
        // past the current extent cannot be reached.
        _body.UpdateLayout();
        _body.ScrollToVerticalOffset(offset);
    }

    /// <inheritdoc cref="Reload(IReadOnlyList{SymbolDefinition},IReadOnlySet{SymbolDefId}?,string?)"/>
    public void Reload(SymbolLibrary library)
    {
        ArgumentNullException.ThrowIfNull(library);
        Reload(library.Symbols, library.UserSymbolIds, library.UserDirectory);
    }

    /// <summary>
    /// Load a library's symbols into the palette.
    /// </summary>
    /// <param name="library">The library whose symbols to show.</param>
    public void Load(SymbolLibrary library)
    {
        ArgumentNullException.ThrowIfNull(library);
        // Read the preferences sidecar when no host installed one.
        _preferences ??= UserSymbolPreferences.Load();
        Load(library.Symbols, library.UserSymbolIds, library.UserDirectory);
    }

    /// <summary>Select the search box and put the caret in it (Ctrl+E).</summary>
    public void FocusSearch()
    {
        _search.Focus();
        _search.SelectAll();
    }

    /// <summary>
    /// Deselect rows in every category <see cref="ListBox"/>. The composer marquee-selects on the
    /// canvas; leaving the last stamped symbol highlighted in the palette is misleading.
    /// </summary>
    public void ClearSelection()
    {
        _syncingSelection = true;
        // The guard stops the cleared lists from raising SymbolChosen or noting a pick.
        foreach (var list in _lists)
            list.SelectedItem = null;
        _syncingSelection = false;
    }

    /// <summary>Load the symbols to show and rebuild the list (called once at startup).</summary>
    public void Load(IReadOnlyList<SymbolDefinition> symbols,
                     IReadOnlySet<SymbolDefId>? userSymbolIds = null,
                     string? userDirectory = null)
    {
        ArgumentNullException.ThrowIfNull(symbols);
        _symbols = symbols;
        _userSymbolIds = userSymbolIds ?? new HashSet<SymbolDefId>();
        // Unlike Reload, a null directory here replaces the old one outright.
        _userDirectory = userDirectory;
        Rebuild();
    }

    private void OnSearchKey(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            // Escape in the box clears the query and hands focus back to the host.
            _search.Clear();
            e.Handled = true;
            SearchDismissed?.Invoke();
            return;
        }
        // Only Ctrl exactly; Ctrl+Shift+E falls through as ordinary input.
        if (e.Key == Key.E && Keyboard.Modifiers == ModifierKeys.Control)
        {
            // Ctrl+E while already in the box just selects its text.
            _search.SelectAll();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Raised when the user presses Escape in the search box, after the query has been cleared.
    /// </summary>
    public event Action? SearchDismissed;

    /// <summary>
    /// Raised when Escape is pressed anywhere in the palette outside the search box.
    /// </summary>
    public event Action? EscapePressed;

    /// <summary>
    /// Escape outside the search box is handed to <see cref="EscapePressed"/>; the keyboard
    /// context-menu keys retarget the menu at the focused element first.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Escape inside the search box is left to OnSearchKey, which clears the query first.
        if (e.Key == Key.Escape && !_search.IsKeyboardFocusWithin)
        {
            e.Handled = true;
            EscapePressed?.Invoke();
            return;
        }

        // The menu key and Shift+F10 open the same context menu as a right-click on the focused element.
        if (e.Key == Key.Apps || (e.Key == Key.F10 && Keyboard.Modifiers == ModifierKeys.Shift))
            PointMenuAt((Keyboard.FocusedElement as DependencyObject));

        base.OnPreviewKeyDown(e);
    }

    /// <summary>Right-click retargets the menu at whatever is under the pointer.</summary>
    protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
    {
        // The preview event runs before the menu opens, so the target is set even on elements that
        // open their own context menu.
        PointMenuAt(e.OriginalSource as DependencyObject);
        base.OnPreviewMouseRightButtonDown(e);
    }

    private void Rebuild()
    {
        _groups.Children.Clear();
        _lists.Clear();

        // The hint is keyed to the raw text, so a query of only spaces hides it even though the
        // trimmed query is empty.
        _searchHint.Visibility = _search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

        var query = _search.Text.Trim();
        var groups = PaletteGrouping.Build(
            _symbols, _userSymbolIds, query,
            _preferences?.Favourites, _preferences?.Recent, _preferences?.CategoryOrder);

        // The header menu's Move up / Move down operate on the order that is on screen right now.
        _categories.Clear();
        foreach (var group in groups)
        {
            // Only sections that map to a category count toward the move order; favourites,
            // recents and user sections are left out.
            if (PaletteGrouping.CategoryOf(group.Key) is { } category) _categories.Add(category);
        }

        // Let the preferences drop categories that are no longer shown.
        _preferences?.ForgetMissingCategories(_categories);

        // An empty list without a query shows nothing, so the note only appears when the search
        // has filtered everything out.
        if (groups.Count == 0 && query.Length > 0)
        {
            var none = PanelChrome.Note($"No symbol matches “{query}”.");
            none.Margin = new Thickness(0, 4, 0, 0);
            _groups.Children.Add(none);
            return;
        }

        foreach (var group in groups)
            _groups.Children.Add(Group(group));
    }

    private Expander Group(PaletteGroup group)
    {
        // Example: a category with 12 members shows a header of "Resistors (12)".
        var header = PanelChrome.SectionHeader($"{group.Title} ({group.Members.Count})");
        header.Margin = new Thickness(0);

        var list = new ListBox
        {
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            Margin = new Thickness(0, 2, 0, 2),
            Focusable = false,
            // The section's key, read back when the selection is saved and restored.
            Tag = group.Key,
        };
        ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
        // Rows scroll with the whole panel: nested independent scroll wheels feel broken,
        // and the one ScrollViewer around this stack owns the wheel.
        ScrollViewer.SetVerticalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
        // The ListBox itself is the automation element, so the group needs a name of its own.
        AutomationProperties.SetName(list, group.Title);

        foreach (var definition in group.Members)
            list.Items.Add(Item(definition, group.MarkUserSymbols && _userSymbolIds.Contains(definition.Id)));

        list.SelectionChanged += (sender, _) => OnListSelection((ListBox)sender);
        _lists.Add(list);

        // What decides whether this section opens. A section that is not collapsible always stays
        // open; a category uses its persisted flag, and any other section the in-memory set.
        var category = PaletteGrouping.CategoryOf(group.Key);

        var expander = new Expander
        {
            Header = header,
            Content = list,
            IsExpanded = !group.Collapsible || (category is null ? !_collapsed.Contains(group.Key) : CategoryIsOpen(category)),
            Margin = new Thickness(0, 0, 0, 2),
            Tag = group.Key,
            ContextMenu = _menu.Menu,
        };
        AutomationProperties.SetName(expander, group.Title);

        if (category is not null)
        {
            // These handlers are attached after IsExpanded is set in the initializer, so building
            // the panel does not write to the preferences.
            expander.Expanded += (_, _) => OpenCategory(category, true);
            expander.Collapsed += (_, _) => OpenCategory(category, false);
        }
        else if (group.Collapsible)
        {
            expander.Expanded += (_, _) => _collapsed.Remove(group.Key);
            expander.Collapsed += (_, _) => _collapsed.Add(group.Key);
        }
        return expander;
    }

    /// <summary>Is this category open?</summary>
    /// <remarks>
    /// Backed by the preferences sidecar when one is wired, with the in-memory set only as the
    /// fallback when there is none.
    /// </remarks>
    private bool CategoryIsOpen(string category)
        => _preferences is null ? _openCategories.Contains(category) : _preferences.IsCategoryExpanded(category);

    private void OpenCategory(string category, bool open)
    {
        // The in-memory set is always updated too, so it is current if the preferences are later
        // removed.
        if (open) _openCategories.Add(category);
        else _openCategories.Remove(category);
        _preferences?.SetCategoryExpanded(category, open);
    }

    private ListBoxItem Item(SymbolDefinition definition, bool markAsUserSymbol)
    {
        var label = new TextBlock
        {
            Text = definition.Name,
            FontSize = PanelChrome.BodyFontSize,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0),
        };

        // The shape on the left, so the eye can scan a category by silhouette.
        var thumbnail = SymbolThumbnail.Create(definition);
        DockPanel.SetDock(thumbnail, Dock.Left);

        var content = new DockPanel { LastChildFill = true };
        content.Children.Add(thumbnail);
        if (markAsUserSymbol)
        {
            var badge = MineBadge();
            DockPanel.SetDock(badge, Dock.Right);
            // DockPanel docks children in order and the last fills, so the label must be added
            // last to take the space between.
            content.Children.Add(badge); // after the thumbnail, so it takes the right edge
        }
        content.Children.Add(label);

        var item = new ListBoxItem
        {
            Content = content,
            Tag = definition,
            ToolTip = Tip(definition, markAsUserSymbol || _userSymbolIds.Contains(definition.Id)),
            Padding = new Thickness(2),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            ContextMenu = _menu.Menu,
        };
        AutomationProperties.SetName(item, _userSymbolIds.Contains(definition.Id) ? definition.Name + " (my symbol)" : definition.Name);
        return item;
    }

    /// <summary>The tiny "mine" tag a user-saved symbol wears so it is distinguishable from stock.</summary>
    private static Border MineBadge() => new()
    {
        Child = new TextBlock
        {
            Text = "mine",
            FontSize = 9.5,
            Foreground = Brushes.White,
            Margin = new Thickness(4, 0, 4, 0),
        },
        Background = new SolidColorBrush(Color.FromRgb(107, 114, 128)), // neutral grey: not a severity
        CornerRadius = new CornerRadius(2),
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(4, 0, 2, 0),
    };

    private static object Tip(SymbolDefinition definition, bool userSymbol)
    {
        var title = new TextBlock
        {
            Text = definition.Name,
            FontSize = PanelChrome.BodyFontSize,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 2),
        };
        var id = PanelChrome.Note(definition.Id.Value);
        id.Margin = new Thickness(0);
        // Example: one pin gives "1 pin", three give "3 pins".
        var pins = PanelChrome.Note(definition.Pins.Count == 1 ? "1 pin" : $"{definition.Pins.Count} pins");
        pins.Margin = new Thickness(0);
        var stack = new StackPanel();
        stack.Children.Add(title);
        stack.Children.Add(id);
        stack.Children.Add(pins);
        if (userSymbol)
        {
            var note = PanelChrome.Note($"My symbol · {definition.Category}");
            note.Margin = new Thickness(0, 2, 0, 0);
            stack.Children.Add(note);
        }
        return stack;
    }

    /// <summary>
    /// Raise <see cref="SymbolChosen"/> for a newly selected row only, then clear the other lists'
    /// selection without re-triggering the event.
    /// </summary>
    private void OnListSelection(ListBox source)
    {
        // Clearing the other lists below sets SelectedItem, which raises SelectionChanged again;
        // the flag makes those nested calls return here.
        if (_syncingSelection) return;
        // A deselection or a non-symbol row raises nothing.
        if (source.SelectedItem is not ListBoxItem { Tag: SymbolDefinition definition }) return;

        _syncingSelection = true;
        foreach (var list in _lists)
        {
            if (!ReferenceEquals(list, source)) list.SelectedItem = null;
        }
        _syncingSelection = false;

        SymbolChosen?.Invoke(definition);

        // Picking a symbol is noted in the preferences. When that makes it show somewhere it did not
        // before, the palette is rebuilt — deferred, because Rebuild clears _lists and this list is
        // still raising its own SelectionChanged.
        var preferences = _preferences;
        if (preferences is not null)
        {
            // Sample before NoteChosen changes the recents, so the check is whether the symbol was
            // already listed there.
            var wasShowing = preferences.IsFavourite(definition.Id)
                          || preferences.Recent.Contains(definition.Id);
            // No rebuild when the symbol already showed in favourites or recents: the rows the
            // user sees stay put and keyboard navigation is not reset.
            if (preferences.NoteChosen(definition.Id) && !wasShowing) QueueRefresh();
        }
    }

    /// <summary>The selected row, as its symbol and the section it sits in.</summary>
    private (SymbolDefId Symbol, string? SectionKey)? SelectedRow()
    {
        foreach (var list in _lists)
        {
            if (list.SelectedItem is ListBoxItem { Tag: SymbolDefinition symbol })
                return (symbol.Id, list.Tag as string);
        }
        return null;
    }

    /// <summary>
    /// Put the highlight back on the same drawing after a rebuild.
    /// </summary>
    /// <remarks>
    /// The same symbol can live in several sections, so matching on id alone would drop the mark into
    /// whichever list holds the id first. The section's <see cref="FrameworkElement.Tag"/> decides
    /// which copy wins; otherwise the first copy found is selected, and an id that has vanished is
    /// left unmarked.
    /// </remarks>
    private void Reselect((SymbolDefId Symbol, string? SectionKey)? row)
    {
        if (row is not { } selected) return;
        var (id, sectionKey) = selected;

        // Restoring a selection must not raise SymbolChosen again or note the pick.
        _syncingSelection = true;
        ListBox? fallback = null;
        ListBoxItem? fallbackItem = null;

        foreach (var list in _lists)
        {
            foreach (var node in list.Items)
            {
                // Skip everything except the rows for this id. After the first match in a list
                // that is not the wanted section, break out and move on to the next list.
                if (node is not ListBoxItem item || item.Tag is not SymbolDefinition defined || defined.Id != id) continue;

                // The section key is null when it was not a string; two nulls still compare
                // equal and count as the same section.
                if (string.Equals(list.Tag as string, sectionKey, StringComparison.Ordinal))
                {
                    list.SelectedItem = item;
                    // Lower the guard on this early exit as well, or later clicks would never
                    // raise SymbolChosen.
                    _syncingSelection = false;
                    return; // the copy the user was actually looking at
                }

                // Keep only the first copy found, in panel order, as the fallback when the
                // original section is gone.
                fallback ??= list;
                fallbackItem ??= item;
                break;
            }
        }

        if (fallback is not null) fallback.SelectedItem = fallbackItem;
        _syncingSelection = false;
    }
}
