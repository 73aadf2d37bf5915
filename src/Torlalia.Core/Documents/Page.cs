/*
 * A drawing page that keeps its elements in insertion order, with size, orientation, grid
 * reference and template defaulting to A3 landscape.
 */
namespace Torlalia.Core.Documents;


public sealed class Page
{
    public PageId Id { get; }
    public int Number { get; internal set; }
    public string Name { get; internal set; }
    public PageSize Size { get; internal set; } = PageSize.A3;
    public PageOrientation Orientation { get; internal set; } = PageOrientation.Landscape;
    public GridRefSpec GridRef { get; internal set; } = GridRefSpec.Default;
    public string TemplateId { get; internal set; } = "a3-landscape-default";

    private readonly List<ElementBase> _elements = new();
    public IReadOnlyList<ElementBase> Elements => _elements;
    /// <summary>
    /// Internal mutable access to the same list, for code in this assembly that adds or removes
    /// elements.
    /// </summary>
    internal List<ElementBase> ElementsMutable => _elements;

    internal Page(PageId id, int number, string name) { Id = id; Number = number; Name = name; }

    /// <summary>
    /// Linear search; returns null when no element on this page has the Id.
    /// </summary>
    public ElementBase? FindElement(ElementId id) => _elements.FirstOrDefault(e => e.Id == id);
}
