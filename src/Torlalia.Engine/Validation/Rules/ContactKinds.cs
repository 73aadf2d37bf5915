using Torlalia.Core.Devices;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// The contact members of the <see cref="FunctionSlotKind"/> family — everything that
/// switches — shared by the rules that reason about it.
/// </summary>
internal static class ContactKinds
{
    /// <summary>
    /// Coil and every kind not listed here count as non-contacts, so a new switching kind must be
    /// added here for CoilWithoutContactsRule to see it.
    /// </summary>
    internal static bool IsContact(FunctionSlotKind kind) =>
        kind is FunctionSlotKind.AuxNO
            or FunctionSlotKind.AuxNC
            or FunctionSlotKind.Changeover
            or FunctionSlotKind.ContactMomentary
            or FunctionSlotKind.ContactTimed;
}
