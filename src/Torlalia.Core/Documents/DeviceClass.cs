namespace Torlalia.Core.Documents;

/// <summary>
/// One letter class for the device tag, e.g. <c>-K1</c> is a contactor; <c>-S1</c> a pushbutton.
///
/// Described as data rather than an enum because the same letter can mean different things in different
/// standards, and a fixed set would hard-code one convention.
/// </summary>
/// <param name="Key">The letter code as it appears in the tag.</param>
/// <param name="Prefix">The full tag prefix, e.g. <c>-XT</c>.</param>
/// <param name="Description">What a device of this class is, shown when the user picks one.</param>
public sealed record DeviceClass(string Key, string Prefix, string Description);
