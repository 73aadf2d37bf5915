using Torlalia.Core.Devices;
using Torlalia.Core.Symbols;

namespace Torlalia.Core.Documents;

/// <summary>
/// The root document. The unit of save/load.
///
/// Owns the devices, pages and plugs that make up a design.
/// </summary>
/// <remarks>
/// Mutable by design: the editor creates a project and adds pages and devices to it over its lifetime.
///
/// A project may carry the library symbols it uses, keyed by <see cref="SymbolDefId"/>, in
/// <see cref="EmbeddedSymbols"/>.
/// </remarks>
public sealed class Project
{
    /// <summary>How the drawing is titled, numbered, revised and signed off.</summary>
    public ProjectMetadata Metadata { get; internal set; } = new();

    /// <summary>Wire types, device classes and the rest of the project's conventions.</summary>
    public ProjectSettings Settings { get; internal set; } = new();

    /// <summary>
    /// Pages are kept in insertion order. Every lookup below scans this list, so if two pages share
    /// an id, the first one wins.
    /// </summary>
    private readonly List<Page> _pages = [];

    /// <summary>The project's pages. Empty until added, which is what a new project starts with.</summary>
    public IReadOnlyList<Page> Pages => _pages;

    /// <summary>
    /// This hands out the same list that Pages wraps, not a copy. Edits made in this assembly show
    /// through the read-only view at once.
    /// </summary>
    internal List<Page> PagesMutable => _pages;

    /// <summary>
    /// Devices are kept in insertion order. FindDevice and FindDeviceByTag return the first match,
    /// so duplicate ids or tags shadow each other.
    /// </summary>
    private readonly List<Device> _devices = [];

    /// <summary>Every device declared in the project.</summary>
    public IReadOnlyList<Device> Devices => _devices;

    /// <summary>
    /// This is the live backing list. Outside this assembly, callers see it only through Devices.
    /// </summary>
    internal List<Device> DevicesMutable => _devices;

    /// <summary>
    /// Terminal strips have no Find helper here; callers search TerminalStrips themselves.
    /// </summary>
    private readonly List<TerminalStrip> _terminalStrips = [];

    /// <summary>
    /// This is a read-only view over the same list that TerminalStripsMutable edits.
    /// </summary>
    public IReadOnlyList<TerminalStrip> TerminalStrips => _terminalStrips;

    /// <summary>
    /// This is the live backing list for TerminalStrips, not a copy.
    /// </summary>
    internal List<TerminalStrip> TerminalStripsMutable => _terminalStrips;

    /// <summary>
    /// Plugs are kept in insertion order. FindPlug returns the first plug with a matching id.
    /// </summary>
    private readonly List<Plug> _plugs = [];

    /// <summary>The plugs declared in the project.</summary>
    public IReadOnlyList<Plug> Plugs => _plugs;

    /// <summary>
    /// This is the live backing list that Plugs wraps.
    /// </summary>
    internal List<Plug> PlugsMutable => _plugs;

    /// <summary>
    /// The key comes from the map, not from the definition. Nothing here checks that a definition's
    /// own id matches its key.
    /// </summary>
    private readonly Dictionary<SymbolDefId, SymbolDefinition> _embeddedSymbols = [];

    /// <summary>
    /// Symbols this project carries with itself, keyed by <see cref="SymbolDefId"/>.
    ///
    /// Most projects start empty and resolve their symbols from the installed symbol library. A project
    /// that wants to be self-contained copies the symbols it uses in here.
    /// </summary>
    public IReadOnlyDictionary<SymbolDefId, SymbolDefinition> EmbeddedSymbols => _embeddedSymbols;

    /// <summary>
    /// Writes through the indexer replace any symbol already stored under that id. Dictionary.Add
    /// would throw on a duplicate instead.
    /// </summary>
    internal Dictionary<SymbolDefId, SymbolDefinition> EmbeddedSymbolsMutable => _embeddedSymbols;

    /// <summary>The page with that id, or <c>null</c> if there is none.</summary>
    public Page? FindPage(PageId id) => _pages.FirstOrDefault(p => p.Id == id);

    /// <summary>The device with that id, or <c>null</c>.</summary>
    public Device? FindDevice(DeviceId id) => _devices.FirstOrDefault(d => d.Id == id);

    /// <summary>
    /// Returns null when no plug has that id. Like the other finders, it is a linear scan.
    /// </summary>
    public Plug? FindPlug(PlugId id) => _plugs.FirstOrDefault(p => p.Id == id);

    /// <summary>The device with that tag, ignoring case — tags are how people refer to hardware.</summary>
    public Device? FindDeviceByTag(string tag) => _devices.FirstOrDefault(
        d => string.Equals(d.Tag, tag, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The page an element is drawn on, or <c>null</c> if it is not part of this project.
    /// </summary>
    public Page? PageOf(ElementId elementId)
        => _pages.FirstOrDefault(p => p.FindElement(elementId) is not null);

    /// <summary>
    /// Every instance of a device, with the page it is drawn on.
    ///
    /// One device drawn against several symbols is several instances.
    /// </summary>
    public IEnumerable<(Page Page, SymbolInstance Instance)> InstancesOf(DeviceId deviceId)
        => from page in _pages
           from element in page.Elements
           let instance = element as SymbolInstance
           where instance is not null && instance.DeviceId == deviceId
           select (page, instance!);
}
