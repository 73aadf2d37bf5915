namespace Torlalia.Core.Devices;

/// <summary>The electrical function a device performs: motor, drive, relay, sensor or similar.</summary>
public sealed class Device
{
    /// <summary>
    /// Keyed by class attribute key; the public and internal views share this one map.
    /// </summary>
    private readonly Dictionary<string, string> _attributes = [];
    /// <summary>
    /// Declaration order is kept; FindSlot returns the first slot whose Id matches, so with
    /// duplicate ids the later ones are never found.
    /// </summary>
    private readonly List<FunctionSlot> _functionSlots = [];

    internal Device(DeviceId id, string tag, string classKey)
    {
        Id = id;
        Tag = tag;
        ClassKey = classKey;
    }

    /// <summary>The free-text device description (for example "Compressor feed pump").</summary>
    public string Description { get; internal set; } = "";

    /// <summary>The free-text statement of what the device does in the circuit (for example "Drives the air compressor").</summary>
    public string Function { get; internal set; } = "";

    /// <summary>The device's location — the place it is mounted.</summary>
    public string Location { get; internal set; } = "";

    /// <summary>The device's identifier.</summary>
    public DeviceId Id { get; }

    /// <summary>The device reference designator tag, like "M23" or "KM7".</summary>
    public string Tag { get; internal set; }

    /// <summary>The key of the device's device class.</summary>
    public string ClassKey { get; internal set; }

    /// <summary>The device attributes, keyed by class attribute key, like rating and duty.</summary>
    public IReadOnlyDictionary<string, string> Attributes => _attributes;

    /// <summary>Mutable attribute map, for the editing layer.</summary>
    internal Dictionary<string, string> AttributesMutable => _attributes;

    /// <summary>The device's function slots, in declaration order.</summary>
    public IReadOnlyList<FunctionSlot> FunctionSlots => _functionSlots;

    /// <summary>Mutable slot list, for the editing layer.</summary>
    internal List<FunctionSlot> FunctionSlotsMutable => _functionSlots;

    /// <summary>Finds the function slot with the given identifier, or null.</summary>
    public FunctionSlot? FindSlot(string slotId) => _functionSlots.FirstOrDefault(s => s.Id == slotId);
}
