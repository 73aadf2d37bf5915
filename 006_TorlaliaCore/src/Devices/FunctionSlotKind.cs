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
}
