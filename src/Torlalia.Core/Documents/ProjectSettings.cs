namespace Torlalia.Core.Documents;

/// <summary>
/// Per-project configuration: the conventions a drawing is drawn to.
///
/// These are data, deliberately, so that one project can standardise on a different wire table or reference
/// format than another without any code change.
/// </summary>
public sealed class ProjectSettings
{
    /// <summary>
    /// Lookups below scan this table, so the first entry with a given id wins.
    /// </summary>
    private readonly List<WireType> _wireTypes = [];

    /// <summary>
    /// The project's wire-type table.
    /// </summary>
    public IReadOnlyList<WireType> WireTypes => _wireTypes;

    /// <summary>
    /// This is the live backing list that WireTypes wraps.
    /// </summary>
    internal List<WireType> WireTypesMutable => _wireTypes;

    /// <summary>
    /// Nothing here stops two classes from sharing a key.
    /// </summary>
    private readonly List<DeviceClass> _deviceClasses = [];

    /// <summary>
    /// The letter codes devices are tagged with, e.g. <c>-K1</c>, <c>-S1</c>.
    /// </summary>
    public IReadOnlyList<DeviceClass> DeviceClasses => _deviceClasses;

    /// <summary>
    /// This is the live backing list for DeviceClasses.
    /// </summary>
    internal List<DeviceClass> DeviceClassesMutable => _deviceClasses;
    /// <summary>
    /// Patterns are kept in insertion order. FindPlcAddressPattern returns the first key match.
    /// </summary>
    private readonly List<PlcAddressPattern> _plcAddressPatterns = [];

    /// <summary>
    /// The PLC addressing schemes offered when the user draws a contact or a coil.
    ///
    /// A table rather than an enum so that a project can standardise on its site's scheme without code.
    /// </summary>
    public IReadOnlyList<PlcAddressPattern> PlcAddressPatterns => _plcAddressPatterns;

    /// <summary>
    /// This is the live backing list for PlcAddressPatterns.
    /// </summary>
    internal List<PlcAddressPattern> PlcAddressPatternsMutable => _plcAddressPatterns;
    /// <summary>
    /// The id match is ordinal and case-sensitive, unlike FindPlcAddressPattern. Returns null if
    /// the id is not in the table.
    /// </summary>
    public WireType? FindWireType(string id) => _wireTypes.FirstOrDefault(w => w.Id == id);

    /// <summary>
    /// The key match ignores case, so "S7" and "s7" find the same pattern.
    /// </summary>
    public PlcAddressPattern? FindPlcAddressPattern(string key)
        => _plcAddressPatterns.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));

    /// <summary>The editing grid pitch for this project, in millimetres at 1:1.</summary>
    public double BaseGridMm { get; internal set; } = 2.5;

    /// <summary>
    /// How a cross-reference is written out, with <c>{page}</c> and <c>{column}</c> as placeholders.
    ///
    /// <c>/{page}.{column}</c> gives <c>/12.3</c>.
    /// </summary>
    public string CrossRefFormat { get; internal set; } = "/{page}.{column}";
    /// <summary>
    /// This names an entry in WireTypes, but a new project's table starts empty, so
    /// FindWireType(DefaultWireTypeId) returns null until a wire type with this id is added.
    /// </summary>
    public string DefaultWireTypeId { get; internal set; } = "l1";
}
