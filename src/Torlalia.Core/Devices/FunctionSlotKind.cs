namespace Torlalia.Core.Devices;

/// <summary>
/// Role a function slot plays in the device's operation.
/// </summary>
public enum FunctionSlotKind
{
    /// <summary>
    /// The order of these values sets their underlying integers, so adding a value belongs at the
    /// end.
    /// </summary>
    Coil,
    MainContacts,
    AuxNO,
    AuxNC,
    /// <summary>Combined NO+NC on a single slot.</summary>
    Changeover,
    OverloadTrip,
    PlcChannel,
    Other,
    /// <summary>A generated PLC rack overview: the device as a whole, one pin per channel.</summary>
    PlcRack,
    ContactMomentary,
    ContactTimed,
    /// <summary>A slot with no terminal pair of its own.</summary>
    Auxiliary,
    /// <summary>A shared resource (supply, earth), placed without joining a device.</summary>
    Resource,
}
