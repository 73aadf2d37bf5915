namespace Torlalia.Core.Devices;

/// <summary>A function slot: a part of a device (a pole, contact, coil or winding) that symbols can bind to.</summary>
public sealed record FunctionSlot(
    string Id,
    string Label,
    FunctionSlotKind Kind,
    int Max = 1,
    string Description = "",
    string PlcKind = "");
