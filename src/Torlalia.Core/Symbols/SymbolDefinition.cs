/*
 * A symbol definition bundles graphics, pins and attribute slots, and Validate checks its pins
 * against a base grid. Validate is an iterator, so its checks run only as the caller enumerates
 * the messages.
 */
using Torlalia.Core.Devices;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Symbols;

public sealed record SymbolDefinition(
    SymbolDefId Id,
    int Version,
    string Name,
    string Category,
    string Standard,
    string DefaultClassKey,
    IReadOnlyList<string> Keywords,
    Rect2D Bounds,
    IReadOnlyList<GraphicPrimitive> Graphics,
    IReadOnlyList<Pin> Pins,
    IReadOnlyList<AttributeSlot> AttributeSlots,
    FunctionSlotKind FunctionSlotKind)
{
    /// <summary>
    /// Rule checks the author / CI can run offline. An empty
    /// sequence means the definition passes.
    /// </summary>
    public IEnumerable<string> Validate(double baseGridMm)
    {
        // Each pin can yield up to two messages, in pin order. The duplicate-id check follows
        // after all pins.
        foreach (var pin in Pins)
        {
            if (!pin.At.IsOnGrid(baseGridMm))
                yield return $"Pin '{pin.Id}' at {pin.At} is off the {baseGridMm} mm grid.";
            // Bounds are inflated by one grid pitch before the containment test.
            if (!Bounds.Inflate(baseGridMm).Contains(pin.At))
                yield return $"Pin '{pin.Id}' at {pin.At} lies outside the symbol bounds.";
        }
        // One message covers all repeats. Ids are compared with default string equality, which is
        // case-sensitive.
        if (Pins.GroupBy(p => p.Id).Any(g => g.Count() > 1))
            yield return "Duplicate pin ids.";
    }
}

public sealed record Pin(
    string Id,
    string Label,
    Point2D At,
    PinDirection Direction,
    double LabelDx = 0,
    double LabelDy = 0);
