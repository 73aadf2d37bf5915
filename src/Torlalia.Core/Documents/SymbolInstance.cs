using Torlalia.Core.Devices;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Documents;

/// <summary>A placed instance of a symbol, bound to a device terminal, connector, pin or nothing.</summary>
public sealed class SymbolInstance : ElementBase
{
    /// <summary>
    /// Insertion-ordered so overrides keep the order they were added in; the public view and the
    /// mutable view share this one instance.
    /// </summary>
    private readonly OrderedDictionary<string, string> _attributeOverrides = new();
    /// <summary>
    /// Offsets, heights and hidden labels are keyed by attribute name independently of the
    /// overrides, so an entry here needs no matching override.
    /// </summary>
    private readonly Dictionary<string, Point2D> _attributeOffsets = new();
    private readonly Dictionary<string, double> _attributeHeights = new();
    /// <summary>
    /// A name listed here hides that attribute on this instance only; adding it twice has no
    /// effect.
    /// </summary>
    private readonly HashSet<string> _hiddenLabels = new();

    /// <summary>
    /// Internal so instances are created through the editing layer; the device, slot, terminal and
    /// plug bindings start null and are set afterwards.
    /// </summary>
    internal SymbolInstance(ElementId id, SymbolDefId symbolDefId, Placement placement)
        : base(id)
    {
        SymbolDefId = symbolDefId;
        Placement = placement;
    }

    /// <summary>The symbol definition being drawn.</summary>
    public SymbolDefId SymbolDefId { get; }

    /// <summary>Where the instance is placed.</summary>
    public Placement Placement { get; internal set; }

    /// <summary>The device bound by this instance, when bound to one and its terminals.</summary>
    public DeviceId? DeviceId { get; internal set; }

    /// <summary>The device function slot bound by this instance, when bound to one and its contact.</summary>
    public string? FunctionSlotId { get; internal set; }

    /// <summary>The terminal strip bound by this instance, when bound to one.</summary>
    public TerminalBinding? Terminal { get; internal set; }

    /// <summary>The plug bound by this instance, when bound to one.</summary>
    public PlugBinding? Plug { get; internal set; }

    /// <summary>Sheet-local attribute overrides, keyed by attribute name (insertion-ordered).</summary>
    public IReadOnlyDictionary<string, string> AttributeOverrides => _attributeOverrides;

    /// <summary>Mutable override map, for the editing layer.</summary>
    internal OrderedDictionary<string, string> AttributeOverridesMutable => _attributeOverrides;

    /// <summary>Sheet-local attribute placement offsets, keyed by attribute name.</summary>
    public IReadOnlyDictionary<string, Point2D> AttributeOffsets => _attributeOffsets;

    /// <summary>Mutable offset map.</summary>
    internal Dictionary<string, Point2D> AttributeOffsetsMutable => _attributeOffsets;

    /// <summary>Per-instance attribute text heights in millimetres, keyed by attribute name.</summary>
    public IReadOnlyDictionary<string, double> AttributeHeights => _attributeHeights;

    /// <summary>Mutable height map.</summary>
    internal Dictionary<string, double> AttributeHeightsMutable => _attributeHeights;

    /// <summary>Attribute names hidden on this instance.</summary>
    public IReadOnlySet<string> HiddenLabels => _hiddenLabels;

    /// <summary>Mutable hidden-label set.</summary>
    internal HashSet<string> HiddenLabelsMutable => _hiddenLabels;
}
