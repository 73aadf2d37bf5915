using System.Windows;
using System.Windows.Controls;
using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.App.Views;

/// <summary>
/// The properties panel: the one selected element's section, chosen by element type through
/// <see cref="IPropertySection.ElementType"/>. A symbol instance goes to the terminal, plug or PLC
/// channel section when that section's <c>Matches</c> says so, else to the generic symbol section.
/// Rebuilt whenever the selection, the document or the current page changes.
/// </summary>
public sealed class PropertiesPanel : UserControl
{
    private static readonly IReadOnlyList<IPropertySection> Sections =
    [
        new WirePropertySection(),
        new TextElementPropertySection(),
        new LocationOutlinePropertySection(),
        new PageLinkArrowPropertySection(),
        new SymbolInstancePropertySection(),
    ];

    private static readonly TerminalInstancePropertySection TerminalSection = new();
    private static readonly PlugInstancePropertySection PlugSection = new();
    private static readonly PlcChannelPropertySection PlcSection = new();

    private readonly StackPanel _body = new() { Margin = new Thickness(8, 0, 8, 8) };
    private AppDocument? _document;
    private string? _focusAfterRefresh;
    private bool _rebuildQueued;

    public PropertiesPanel()
    {
        Content = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = _body,
        };
    }

    /// <summary>Raised with a message for the status bar after an edit or a refusal.</summary>
    public event Action<string>? StatusChanged;

    /// <summary>Shows <paramref name="document"/>'s selection; the previous document is unhooked first.</summary>
    public void Attach(AppDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        if (_document is not null)
        {
            _document.SelectionChanged -= RequestRebuild;
            _document.CurrentPageChanged -= RequestRebuild;
            _document.Changes.Changed -= OnDocumentChanged;
        }

        _document = document;
        document.SelectionChanged += RequestRebuild;
        document.CurrentPageChanged += RequestRebuild;
        document.Changes.Changed += OnDocumentChanged;
        Rebuild();
    }

    private void OnDocumentChanged(DocumentChange change) => RequestRebuild();

    /// <summary>
    /// Coalesced behind the dispatcher, so a transaction of several commands rebuilds once, and a
    /// section's own control is not torn out of the tree while its handler is still running.
    /// </summary>
    private void RequestRebuild()
    {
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

    private void Rebuild()
    {
        _body.Children.Clear();
        if (_document is null)
        {
            return;
        }

        var selection = _document.Selection;
        if (selection.Count != 1)
        {
            var note = PanelChrome.Note(selection.Count == 0
                ? "Nothing selected — click an element to see its properties."
                : $"{selection.Count} elements selected — select one to edit its properties.");
            note.Margin = new Thickness(0, 10, 0, 6);
            _body.Children.Add(note);
            return;
        }

        ElementId id = selection.First();
        ElementBase? element = _document.Project.PageOf(id)?.FindElement(id);
        if (element is null)
        {
            return;
        }

        var ctx = new PropertyEditContext(_document, Status, fieldId => _focusAfterRefresh = fieldId);
        UIElement? built = SectionFor(element, _document.Project)?.Build(element, ctx);
        if (built is not null)
        {
            _body.Children.Add(built);
        }

        // The focus request is spent by this rebuild, whether or not the field came back.
        if (_focusAfterRefresh is { } wanted)
        {
            _focusAfterRefresh = null;
            if (ctx.Fields.TryGetValue(wanted, out var field))
            {
                // Deferred until the new tree is laid out, since a box not yet loaded cannot take focus.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
                {
                    field.Focus();
                    field.CaretIndex = field.Text.Length;
                });
            }
        }
    }

    private static IPropertySection? SectionFor(ElementBase element, Project project)
    {
        if (element is SymbolInstance)
        {
            if (TerminalInstancePropertySection.Matches(element, project)) return TerminalSection;
            if (PlugInstancePropertySection.Matches(element, project)) return PlugSection;
            if (PlcChannelPropertySection.Matches(element, project)) return PlcSection;
        }
        return Sections.FirstOrDefault(section => section.ElementType == element.GetType());
    }

    private void Status(string message) => StatusChanged?.Invoke(message);
}
