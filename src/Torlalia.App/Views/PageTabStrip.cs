using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Page = Torlalia.Core.Documents.Page;

namespace Torlalia.App.Views;

/// <summary>
/// The row of page tabs under the drawing, in the style of an Excel workbook
/// (ADR-0019): a tab per page in reading order, the current one pressed in,
/// and a "+" to append. Right-click a tab for add/insert/move/rename/delete;
/// double-click to rename in place.
/// </summary>
public sealed class PageTabStrip : UserControl
{
    /// <summary>
    /// Holds one ToggleButton per page in page-number order, followed by the "+" button. Lookups by
    /// Tag rely on that layout.
    /// </summary>
    private readonly StackPanel _tabs;

    private AppDocument? _document;
    /// <summary>
    /// True while a rebuild is waiting on the dispatcher, so a burst of change events produces only
    /// one rebuild.
    /// </summary>
    private bool _rebuildQueued;
    /// <summary>
    /// While true, Rebuild does nothing. A rebuild would throw away the TextBox that is editing a
    /// tab's name.
    /// </summary>
    private bool _renaming;

    public PageTabStrip()
    {
        _tabs = new StackPanel { Orientation = Orientation.Horizontal };

        Border border = new()
        {
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(208, 208, 208)),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(4, 3, 4, 3),
        };

        // A project can have more pages than fit, so the strip scrolls.
        border.Child = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _tabs,
        };
        Content = border;
    }

    /// <summary>Raised with a message for the status bar after a page action.</summary>
    public event Action<string>? StatusChanged;

    /// <summary>Tracks <paramref name="document"/>; the strip rebuilds with it.</summary>
    public void Attach(AppDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        // Unhooks the previous document first. Otherwise its events would keep rebuilding this
        // strip for a document it no longer shows.
        if (_document is not null)
        {
            _document.CurrentPageChanged -= RequestRebuild;
            _document.Changes.Changed -= OnDocumentChanged;
        }

        _document = document;
        document.CurrentPageChanged += RequestRebuild;
        document.Changes.Changed += OnDocumentChanged;
        // Builds synchronously so the strip is filled as soon as Attach returns.
        Rebuild();
    }

    private void OnDocumentChanged(DocumentChange change)
    {
        // Other kinds of change don't affect tab labels or order, so they are ignored.
        if (change is PageAdded or PageRemoved or PagesReordered or PageModified)
        {
            // An undone add or delete can leave the view pointed at a page
            // that no longer exists.
            _document?.EnsureCurrentPageValid();
            RequestRebuild();
        }
    }

    /// <summary>
    /// Rebuilds on the dispatcher so that e.g. deleting the current page's
    /// tab does not tear the button being clicked out from under its own
    /// click handler.
    /// </summary>
    private void RequestRebuild()
    {
        if (_rebuildQueued)
        {
            return;
        }

        _rebuildQueued = true;
        // Background priority runs the rebuild after input and rendering work, once the current
        // click handler has returned.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            // Clears the flag before rebuilding, so a change raised during Rebuild can queue
            // another pass.
            _rebuildQueued = false;
            Rebuild();
        });
    }

    private void Rebuild()
    {
        if (_renaming || _document is null)
        {
            // A TextBox standing in for the tab's label must not be replaced
            // by an add/move on another page mid-edit.
            return;
        }

        _tabs.Children.Clear();

        // Tabs follow Page.Number, not the order of Project.Pages. The list is passed on so the
        // Move menu items can find their neighbours.
        List<Page> ordered = _document.Project.Pages.OrderBy(p => p.Number).ToList();
        for (int position = 0; position < ordered.Count; position++)
        {
            _tabs.Children.Add(Tab(ordered[position], position, ordered));
        }

        _tabs.Children.Add(AddButton());
    }

    // --- tabs ---------------------------------------------------------------

    private ToggleButton Tab(Page page, int position, IReadOnlyList<Page> ordered)
    {
        // Captured here so the handlers below keep using this document even if another is attached
        // later.
        AppDocument document = _document!;

        ToggleButton tab = new()
        {
            Content = $"{page.Number} {page.Name}",
            IsChecked = ReferenceEquals(page, document.CurrentPage),
            Padding = new Thickness(9, 2, 9, 2),
            Margin = new Thickness(0, 0, 2, 0),
            MinWidth = 54,
            Tag = page.Id,
            ToolTip = $"Page {page.Number}: {page.Name} — double-click to rename",
        };

        tab.Click += (_, _) =>
        {
            document.ShowPage(page);
            // Sets the pressed state at once, because clicking a ToggleButton would otherwise
            // toggle a checked tab off.
            tab.IsChecked = true;
        };
        tab.MouseDoubleClick += (_, _) => BeginRename(page);
        tab.ContextMenu = TabMenu(page, position, ordered);

        return tab;
    }

    private Button AddButton()
    {
        Button add = new()
        {
            Content = "+",
            Padding = new Thickness(9, 2, 9, 2),
            MinWidth = 26,
            ToolTip = "Add a page",
        };
        add.Click += (_, _) => AddPage();
        return add;
    }

    // --- actions ------------------------------------------------------------

    private void AddPage()
    {
        if (_document is null)
        {
            return;
        }

        // With 3 pages, the new page gets number 4 and the name "Page 4".
        int number = _document.Project.Pages.Count + 1;
        AddPageCommand command = new(number, $"Page {number}");
        Run($"Add page {number}", stack => stack.Execute(command));
        // The command's PageId is read only after Run has executed it.
        ShowById(command.PageId);
        Status($"Added page {number}.");
    }

    private void InsertAfter(Page page)
    {
        if (_document is null)
        {
            return;
        }

        // IndexOf works on the project's page list, not on the number-sorted order used for the tabs.
        int position = IndexOf(page);

        // Added at the end, then pulled to sit right after `page` — one
        // recorded step, so a single undo takes the new page back out.
        AddPageCommand add = new(_document.Project.Pages.Count + 1, $"Page {position + 2}");
        Run("Insert page", stack =>
        {
            stack.Execute(add);
            stack.Execute(new ReorderPagesCommand(add.PageId, position + 1));
        });
        ShowById(add.PageId);
        Status("Inserted a page.");
    }

    private void Move(Page page, Page neighbour)
    {
        Run("Move page", stack => stack.Execute(
            new ReorderPagesCommand(page.Id, IndexOf(neighbour))));
        Status($"Moved \"{page.Name}\".");
    }

    private void Delete(Page page)
    {
        if (_document is null)
        {
            return;
        }

        // A single page can't be deleted.
        if (_document.Project.Pages.Count <= 1)
        {
            // A project with zero pages is nowhere to draw.
            Ask("A project must keep at least one page.", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        int elements = page.Elements.Count;
        // Picks singular or plural, e.g. "1 element" or "3 elements".
        string what = elements == 1 ? "1 element" : $"{elements} elements";
        if (Ask($"Delete page {page.Number} \"{page.Name}\" and the {what} on it?",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        // The name is read before removal so the status message can still use it afterwards.
        string name = page.Name;
        Run("Delete page", stack => stack.Execute(new RemovePageCommand(page.Id)));
        // Moves the view off the deleted page straight away, rather than waiting for the change
        // event.
        _document.EnsureCurrentPageValid();
        Status($"Deleted page \"{name}\".");
    }

    // --- rename in place ----------------------------------------------------

    private void BeginRename(Page page)
    {
        // Rebuilds first so the tab found below belongs to the strip as it is now.
        Rebuild();
        ToggleButton? tab = _tabs.Children
            .OfType<ToggleButton>()
            .FirstOrDefault(t => t.Tag is PageId id && id == page.Id);
        if (tab is null)
        {
            return;
        }

        CommitTextBox editor = new()
        {
            Baseline = page.Name,
            MinWidth = 70,
            Margin = new Thickness(0),
        };
        editor.Committed += value =>
        {
            // An empty name is rejected with a status message, and no command is run.
            if (value.Length == 0)
            {
                Status("A page name cannot be empty.");
                return;
            }

            Run($"Rename page to {value}", stack =>
                stack.Execute(new RenamePageCommand(page.Id, value)));
        };
        editor.PreviewKeyDown += (_, e) =>
        {
            // Enter and Escape end editing here. Whether the value is committed is left to
            // CommitTextBox.
            if (e.Key is Key.Enter or Key.Escape)
            {
                EndRename();
            }
        };
        // Clicking elsewhere also ends the rename, so _renaming can't stay stuck at true.
        editor.LostKeyboardFocus += (_, _) => EndRename();

        // Set before the tab's content is swapped, so no queued rebuild can replace the editor.
        _renaming = true;
        tab.Content = editor;
        editor.Focus();
        editor.SelectAll();
    }

    private void EndRename()
    {
        // Clears the flag before asking for a rebuild, which turns the tab back into a plain
        // label.
        _renaming = false;
        RequestRebuild();
    }

    private ContextMenu TabMenu(Page page, int position, IReadOnlyList<Page> ordered)
    {
        ContextMenu menu = new();
        menu.Items.Add(Item("Insert Page After", () => InsertAfter(page)));
        menu.Items.Add(Item("Rename", () => BeginRename(page)));
        menu.Items.Add(new Separator());

        MenuItem left = Item("Move Left", () => Move(page, ordered[position - 1]));
        // The first tab has no left neighbour. Disabling the item keeps position - 1 from being
        // read.
        left.IsEnabled = position > 0;
        menu.Items.Add(left);

        MenuItem right = Item("Move Right", () => Move(page, ordered[position + 1]));
        // The last tab has no right neighbour.
        right.IsEnabled = position < ordered.Count - 1;
        menu.Items.Add(right);

        menu.Items.Add(new Separator());
        menu.Items.Add(Item("Delete Page…", () => Delete(page)));
        return menu;
    }

    // --- helpers ------------------------------------------------------------

    private static MenuItem Item(string header, Action action)
    {
        MenuItem item = new() { Header = header };
        item.Click += (_, _) => action();
        return item;
    }

    /// <summary>
    /// Compares by reference. A page not found in the list maps to the last index.
    /// </summary>
    private int IndexOf(Page page)
    {
        IReadOnlyList<Page> pages = _document!.Project.Pages;
        for (int i = 0; i < pages.Count; i++)
        {
            if (ReferenceEquals(pages[i], page))
            {
                return i;
            }
        }

        return pages.Count - 1;
    }

    private MessageBoxResult Ask(string text, MessageBoxButton buttons, MessageBoxImage icon)
    {
        Window? window = Window.GetWindow(this);
        // Uses the hosting window as owner when there is one, so the dialog stays on top of it.
        return window is null
            ? MessageBox.Show(text, "Delete page", buttons, icon)
            : MessageBox.Show(window, text, "Delete page", buttons, icon);
    }

    /// <summary>Asks the hosting document to show the page a command added.</summary>
    private void ShowById(PageId id)
    {
        Page? page = _document?.Project.FindPage(id);
        if (page is not null)
        {
            _document!.ShowPage(page);
        }
    }

    /// <summary>Runs a page edit in a transaction, reporting the outcome.</summary>
    private void Run(string label, Action<CommandStack> body)
    {
        if (_document is null)
        {
            return;
        }

        try
        {
            // Everything done inside body is recorded as one undo step under label.
            using (_document.Stack.BeginTransaction(label))
            {
                body(_document.Stack);
            }
        }
        catch (InvalidOperationException ex)
        {
            Status($"{label} failed: {ex.Message}");
        }
    }

    private void Status(string message) => StatusChanged?.Invoke(message);
}
