using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Torlalia.Core.Symbols;

namespace Torlalia.App.Views.Palette;

/// <summary>
/// The right-click menu for the symbol palette — one shared <see cref="System.Windows.Controls.ContextMenu"/>.
/// What the menu is showing for is handed in as data through <see cref="SetTarget"/> and
/// <see cref="SetCategoryTarget"/>, and what the user picks goes back out through raised events,
/// rather than by giving this class a project, services, or a store.
/// </summary>
/// <remarks>
/// <para>
/// <b>One instance, many openings.</b> Every item here is built once; changing which symbol or category,
/// if any, the menu is showing for is a matter of relabelling, re-enabling and showing or hiding the
/// existing items, not rebuilding the menu.
/// </para>
/// <para>
/// <b>Groups of actions under one menu</b> — New Symbol…; Edit… / New From This… / Delete… (the clicked
/// symbol); Add to Favourites / Remove From Favourites (the clicked symbol's favourite membership); and
/// Move Up / Move Down / Reset Order (a category's position among the palette's categories).
/// Edit… and Delete… are enabled only for a user symbol.
/// </para>
/// </remarks>
public sealed class PaletteContextMenu
{
    /// <summary>The automation names the menu's items get — stable handles for UI automation and tests.</summary>
    public const string NewSymbolName = "New symbol";
    public const string EditSymbolName = "Edit symbol";
    public const string NewFromSymbolName = "New symbol from this one";
    public const string DeleteSymbolName = "Delete symbol";
    public const string AddFavouriteName = "Add to favourites";
    public const string RemoveFavouriteName = "Remove from favourites";
    public const string MoveCategoryUpName = "Move category up";
    public const string MoveCategoryDownName = "Move category down";
    public const string ResetCategoryOrderName = "Reset category order";

    // Why "Edit…" is disabled on a shipped symbol — shown through the item's own ToolTip (a disabled
    // MenuItem does not surface its reason any other way).
    private const string ReadOnlyReason =
        "Shipped symbols are read-only, so that a drawing made with one keeps the artwork it was drawn "
        + "with. Use “New From This…” to start your own copy.";

    // Why "Delete…" is disabled on a shipped symbol — the same ToolTip mechanism "Edit…" uses above, for
    // the same reason: a disabled MenuItem does not surface its own reason any other way.
    private const string UndeletableReason =
        "Shipped symbols are part of the product and are not stored in your symbols folder, so there is "
        + "nothing here to delete.";

    // Why "Reset Order" is disabled when there is no custom category order — the same ToolTip
    // mechanism as the reasons above.
    private const string NoOrderToResetReason =
        "The categories are already in the order the library gives them, so there is nothing to reset.";

    private readonly MenuItem _newSymbol;
    private readonly MenuItem _edit;
    private readonly MenuItem _newFrom;
    private readonly MenuItem _delete;
    private readonly MenuItem _favourite;
    private readonly MenuItem _moveUp;
    private readonly MenuItem _moveDown;
    private readonly MenuItem _resetOrder;
    private readonly Separator _separator;
    private readonly Separator _favouriteSeparator;
    private readonly Separator _categorySeparator;

    public PaletteContextMenu()
    {
        _newSymbol = Item("_New Symbol…", NewSymbolName);
        _newSymbol.Click += (_, _) => NewSymbolRequested?.Invoke();

        _edit = Item("_Edit…", EditSymbolName);
        _edit.Click += (_, _) =>
        {
            // The user-symbol check repeats what IsEnabled already enforces, so Edit never fires
            // for a shipped symbol even if it is invoked while disabled.
            if (Target is { } symbol && TargetIsUserSymbol)
                EditSymbolRequested?.Invoke(symbol);
        };

        _newFrom = Item("New _From This…", NewFromSymbolName);
        _newFrom.Click += (_, _) =>
        {
            if (Target is { } symbol)
                NewFromSymbolRequested?.Invoke(symbol);
        };

        _delete = Item("_Delete…", DeleteSymbolName);
        _delete.Click += (_, _) =>
        {
            // Same double guard as Edit: Delete is raised only for a user symbol.
            if (Target is { } symbol && TargetIsUserSymbol)
                DeleteSymbolRequested?.Invoke(symbol);
        };

        _favourite = Item("Add to _Favourites", AddFavouriteName);
        _favourite.Click += (_, _) =>
        {
            if (Target is { } symbol)
                FavouriteToggleRequested?.Invoke(symbol);
        };

        _moveUp = Item("Move _Up", MoveCategoryUpName);
        _moveUp.Click += (_, _) =>
        {
            // Each category action checks its flag again, so a disabled item raises nothing even
            // when clicked through automation.
            if (TargetCategory is { } category && CanMoveCategoryUp)
                MoveCategoryUpRequested?.Invoke(category);
        };

        _moveDown = Item("Move _Down", MoveCategoryDownName);
        _moveDown.Click += (_, _) =>
        {
            if (TargetCategory is { } category && CanMoveCategoryDown)
                MoveCategoryDownRequested?.Invoke(category);
        };

        _resetOrder = Item("_Reset Order", ResetCategoryOrderName);
        _resetOrder.Click += (_, _) =>
        {
            // Reset carries no category argument; the category target only gates whether it may
            // fire.
            if (TargetCategory is not null && HasCustomCategoryOrder)
                ResetCategoryOrderRequested?.Invoke();
        };

        _separator = new Separator();
        _favouriteSeparator = new Separator();
        _categorySeparator = new Separator();
        // Item order fixes the menu layout: New Symbol, the symbol group, favourites, then the
        // category group, each set apart by a separator that hides with its group.
        Menu = new ContextMenu();
        Menu.Items.Add(_newSymbol);
        Menu.Items.Add(_separator);
        Menu.Items.Add(_edit);
        Menu.Items.Add(_newFrom);
        Menu.Items.Add(_delete);
        Menu.Items.Add(_favouriteSeparator);
        Menu.Items.Add(_favourite);
        Menu.Items.Add(_categorySeparator);
        Menu.Items.Add(_moveUp);
        Menu.Items.Add(_moveDown);
        Menu.Items.Add(_resetOrder);
        AutomationProperties.SetName(Menu, "Symbol actions");
        // Starts in the empty-space state, so only New Symbol is visible until a target is set.
        SetTarget(null, isUserSymbol: false);
    }

    /// <summary>The one shared menu.</summary>
    public ContextMenu Menu { get; }

    /// <summary>The symbol the menu is currently showing for, or <see langword="null"/> if there is none.</summary>
    public SymbolDefinition? Target { get; private set; }

    /// <summary>Whether <see cref="Target"/> is a user symbol — controls whether Edit…/Delete… are enabled at all.</summary>
    public bool TargetIsUserSymbol { get; private set; }

    /// <summary>Whether <see cref="Target"/> is already a favourite — decides the Add/Remove label.</summary>
    public bool TargetIsFavourite { get; private set; }

    /// <summary>
    /// The category the menu is currently showing Move Up/Move Down/Reset Order for — set by
    /// <see cref="SetCategoryTarget"/>, cleared by <see cref="SetTarget"/>.
    /// </summary>
    public string? TargetCategory { get; private set; }

    /// <summary>
    /// Whether Move Up is worth offering — decided by the caller, not re-derived here.
    /// </summary>
    public bool CanMoveCategoryUp { get; private set; }

    /// <summary>See <see cref="CanMoveCategoryUp"/>.</summary>
    public bool CanMoveCategoryDown { get; private set; }

    /// <summary>Whether Reset Order is worth offering — there is a custom category order to remove.</summary>
    public bool HasCustomCategoryOrder { get; private set; }

    /// <summary>
    /// Raised when New Symbol… is picked — the menu's one action that has no symbol of its own.
    /// </summary>
    public event System.Action? NewSymbolRequested;

    /// <summary>
    /// Raised when Edit… is picked — only ever on a user symbol, because the item is disabled
    /// otherwise.
    /// </summary>
    public event System.Action<SymbolDefinition>? EditSymbolRequested;

    /// <summary>
    /// Raised when New From This… is picked — any symbol, shipped or not.
    /// </summary>
    public event System.Action<SymbolDefinition>? NewFromSymbolRequested;

    /// <summary>
    /// Raised when Delete… is picked — only ever on a user symbol, because the item is disabled
    /// otherwise.
    /// </summary>
    public event System.Action<SymbolDefinition>? DeleteSymbolRequested;

    /// <summary>
    /// Raised when Add to Favourites / Remove From Favourites is picked — the caller flips the symbol's
    /// favourite membership.
    /// </summary>
    public event System.Action<SymbolDefinition>? FavouriteToggleRequested;

    /// <summary>
    /// Raised when Move Up is picked for <see cref="TargetCategory"/>.
    /// </summary>
    public event System.Action<string>? MoveCategoryUpRequested;

    /// <summary>See <see cref="MoveCategoryUpRequested"/> — the mirror move.</summary>
    public event System.Action<string>? MoveCategoryDownRequested;

    /// <summary>
    /// Raised when Reset Order is picked.
    /// </summary>
    public event System.Action? ResetCategoryOrderRequested;

    /// <summary>
    /// Re-reads what should be shown and enabled for the symbol the menu was opened over, or for
    /// empty space when <paramref name="symbol"/> is <see langword="null"/>. Clears any category target,
    /// so the menu never shows an earlier opening's state.
    /// </summary>
    public void SetTarget(SymbolDefinition? symbol, bool isUserSymbol, bool isFavourite = false)
    {
        Target = symbol;
        // Flags are forced false without a symbol, so no stale user or favourite state can enable
        // Edit or Delete on empty space.
        TargetIsUserSymbol = symbol is not null && isUserSymbol;
        TargetIsFavourite = symbol is not null && isFavourite;
        // A symbol opening always drops the category group; SetCategoryTarget sets it again after
        // calling this.
        TargetCategory = null;
        CanMoveCategoryUp = false;
        CanMoveCategoryDown = false;
        HasCustomCategoryOrder = false;

        // Runs after the category fields are cleared, so the category group is hidden for a symbol
        // or empty space.
        ApplyCategoryItems();

        var symbolVisibility = symbol is not null ? Visibility.Visible : Visibility.Collapsed;
        _separator.Visibility = symbolVisibility;
        _edit.Visibility = symbolVisibility;
        _newFrom.Visibility = symbolVisibility;
        _delete.Visibility = symbolVisibility;
        _favouriteSeparator.Visibility = symbolVisibility;
        _favourite.Visibility = symbolVisibility;

        _edit.IsEnabled = TargetIsUserSymbol;
        // The reason tooltip appears only on a shipped symbol; a user symbol or empty space gets
        // none.
        _edit.ToolTip = symbol is not null && !TargetIsUserSymbol ? ReadOnlyReason : null;
        _newFrom.IsEnabled = symbol is not null;
        _delete.IsEnabled = TargetIsUserSymbol;
        _delete.ToolTip = symbol is not null && !TargetIsUserSymbol ? UndeletableReason : null;
        _favourite.IsEnabled = symbol is not null;
        // The header and automation name change together, so automation finds the item under the
        // name that matches its label.
        _favourite.Header = TargetIsFavourite ? "Remove from _Favourites" : "Add to _Favourites";
        AutomationProperties.SetName(_favourite, TargetIsFavourite ? RemoveFavouriteName : AddFavouriteName);
    }

    /// <summary>
    /// Points the menu at a category with no symbol behind it. Clears <see cref="Target"/>/
    /// <see cref="TargetIsUserSymbol"/>/<see cref="TargetIsFavourite"/> outright and shows the
    /// Move Up/Move Down/Reset Order group, each enabled only as the caller says; a
    /// <see langword="null"/> or empty <paramref name="category"/> hides that group.
    /// </summary>
    public void SetCategoryTarget(
        string? category,
        bool canMoveUp = false,
        bool canMoveDown = false,
        bool hasCustomOrder = false)
    {
        // Resets everything first; this also calls ApplyCategoryItems with a cleared category,
        // then the category fields are set and applied again.
        SetTarget(null, isUserSymbol: false);
        // An empty string counts as no category, so the group stays hidden for it.
        TargetCategory = category is { Length: > 0 } ? category : null;
        // Every enable flag requires a category, so a caller passing true with no category enables
        // nothing.
        CanMoveCategoryUp = TargetCategory is not null && canMoveUp;
        CanMoveCategoryDown = TargetCategory is not null && canMoveDown;
        HasCustomCategoryOrder = TargetCategory is not null && hasCustomOrder;
        ApplyCategoryItems();
    }

    /// <summary>
    /// Shows the category group only when <see cref="TargetCategory"/> is non-<see langword="null"/>,
    /// enabling each Move/Reset item only when its own <see cref="CanMoveCategoryUp"/>/
    /// <see cref="CanMoveCategoryDown"/>/<see cref="HasCustomCategoryOrder"/> holds.
    /// </summary>
    private void ApplyCategoryItems()
    {
        var isCategoryTarget = TargetCategory is not null;
        var categoryVisibility = isCategoryTarget ? Visibility.Visible : Visibility.Collapsed;
        _categorySeparator.Visibility = categoryVisibility;
        _moveUp.Visibility = categoryVisibility;
        _moveDown.Visibility = categoryVisibility;
        _resetOrder.Visibility = categoryVisibility;

        _moveUp.IsEnabled = CanMoveCategoryUp;
        _moveDown.IsEnabled = CanMoveCategoryDown;
        _resetOrder.IsEnabled = HasCustomCategoryOrder;
        // The reason tooltip shows only when the group is visible and Reset is disabled.
        _resetOrder.ToolTip = isCategoryTarget && !HasCustomCategoryOrder ? NoOrderToResetReason : null;
    }

    /// <summary>
    /// Maps a right-click opening's source back to the <see cref="SymbolDefinition"/> held in the
    /// <see cref="FrameworkElement.Tag"/> of the <c>ListBoxItem</c> it is inside, or
    /// <see langword="null"/> if the source is not inside such an item.
    /// </summary>
    public static SymbolDefinition? SymbolUnder(DependencyObject source)
    {
        // Walks from the clicked element up to the root; the first ListBoxItem whose Tag is a
        // symbol wins, so nested items resolve to the innermost.
        for (var node = source; node is not null; node = ParentOf(node))
        {
            if (node is ListBoxItem { Tag: SymbolDefinition symbol })
                return symbol;
        }

        return null;
    }

    /// <summary>
    /// Maps a right-click opening's source to the category it was opened over: walks the ancestry for an
    /// <c>Expander</c> whose <see cref="FrameworkElement.Tag"/> is a string and answers
    /// <see cref="PaletteGrouping.CategoryOf"/> for it. <see langword="null"/> when a <c>ListBox</c> is
    /// reached first, or when no such <c>Expander</c> is found.
    /// </summary>
    public static string? CategoryUnder(DependencyObject source)
    {
        // Order matters: the ListBox test comes first, so a click on a symbol inside an expanded
        // category is not taken as a category click.
        for (var node = source; node is not null; node = ParentOf(node))
        {
            // Anything inside a list — a symbol row or the list's own background — is not a
            // category header.
            if (node is ListBox)
                return null;
            if (node is Expander { Tag: string tag })
                return PaletteGrouping.CategoryOf(tag);
        }

        return null;
    }

    /// <summary>
    /// One step up the tree — the visual parent whenever the node is a <c>Visual</c> or <c>Visual3D</c>,
    /// falling back to the logical parent when there is none; the logical parent otherwise.
    /// </summary>
    private static DependencyObject? ParentOf(DependencyObject node)
        => node is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node)
            : LogicalTreeHelper.GetParent(node);

    /// <summary>
    /// A <see cref="MenuItem"/> with its automation name and <see cref="ToolTipService.ShowOnDisabledProperty"/>
    /// set, so a disabled item's ToolTip still shows why it is disabled.
    /// </summary>
    private static MenuItem Item(string header, string accessibleName)
    {
        var item = new MenuItem { Header = header };
        AutomationProperties.SetName(item, accessibleName);
        // Without this a disabled MenuItem shows no ToolTip, and the reason texts above would
        // never appear.
        ToolTipService.SetShowOnDisabled(item, true);
        return item;
    }
}
