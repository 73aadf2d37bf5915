namespace Torlalia.Core.Documents;

/// <summary>
/// One PLC addressing scheme the user can pick for a contact or a coil.
///
/// How an address is written follows a convention the project chooses rather than whatever someone typed.
/// </summary>
/// <param name="Key">Stable name the project refers to this scheme by.</param>
/// <param name="Name">Display name in the dialog.</param>
/// <param name="Pattern">The address format, with placeholders.</param>
/// <param name="NumberStep">How a module's numbers advance when the user enters one number and the rest are laid out.</param>
public sealed record PlcAddressPattern(string Key, string Name, string Pattern, int NumberStep = 1);
