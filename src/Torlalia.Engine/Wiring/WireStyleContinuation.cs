using System.Globalization;
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Wiring;

/// <summary>
/// Resolves which segment style a wire end continues from: for a pin of a two-terminal symbol
/// that is the wire at the paired terminal, for a wire reference it is the wire already at that
/// reference.
/// </summary>
public static class WireStyleContinuation
{
    /// <summary>The line/tick style of the wire at <paramref name="reference"/>, if any.</summary>
    public static WireStyle? FromRef(Project project, Page page, ConnectionRef reference)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(page);

        // A reference without a pin is matched directly against the wire start and end references.
        if (reference.PinId is null)
        {
            return WireAt(page, reference)?.Style;
        }

        if (page.FindElement(reference.ElementId) is not SymbolInstance instance)
        {
            return null;
        }

        if (!project.EmbeddedSymbols.TryGetValue(instance.SymbolDefId, out SymbolDefinition? definition))
        {
            return null;
        }

        string? pairedPin = PairedPinId(definition, reference.PinId);
        if (pairedPin is null)
        {
            return null;
        }

        return WireAt(page, ConnectionRef.ToPin(reference.ElementId, pairedPin))?.Style;
    }

    /// <summary>The opposing terminal of a two-terminal symbol: the other pin of a pair, or the
    /// numbered neighbour of the given pin. Null for other symbols or unknown pins.</summary>
    public static string? PairedPinId(SymbolDefinition definition, string pinId)
    {
        ArgumentNullException.ThrowIfNull(definition);
        ArgumentNullException.ThrowIfNull(pinId);

        Pin? pin = Find(definition, pinId);
        if (pin is null)
        {
            return null;
        }

        // With exactly two pins, the other pin is the pair, but only if the two pins face opposite
        // ways.
        if (definition.Pins.Count == 2)
        {
            Pin other = definition.Pins[0].Id == pinId ? definition.Pins[1] : definition.Pins[0];
            return Opposes(pin.Direction, other.Direction) ? other.Id : null;
        }

        // Counts the trailing ASCII digits of the id, e.g. "X12" gives i = 2.
        int i = 0;
        while (i < pinId.Length && char.IsAsciiDigit(pinId[^(i + 1)]))
        {
            i++;
        }

        if (i == 0)
        {
            return null;
        }

        // A digit run too large for int makes int.Parse throw OverflowException. Leading zeros are
        // dropped, so "X01" looks for "X2".
        int number = int.Parse(pinId[^i..], CultureInfo.InvariantCulture);
        // Pairs odd with the next number and even with the previous one: 1↔2, 3↔4, so "X12" pairs
        // with "X11".
        int paired = number % 2 == 0 ? number - 1 : number + 1;
        string pairedPinId = pinId[..^i] + paired.ToString(CultureInfo.InvariantCulture);

        Pin? pairedPin = Find(definition, pairedPinId);
        return pairedPin is not null && Opposes(pin.Direction, pairedPin.Direction)
            ? pairedPin.Id
            : null;
    }

    private static Pin? Find(SymbolDefinition definition, string pinId)
    {
        foreach (Pin pin in definition.Pins)
        {
            if (string.Equals(pin.Id, pinId, StringComparison.Ordinal))
            {
                return pin;
            }
        }

        return null;
    }

    /// <summary>
    /// Only exact opposites count; equal or perpendicular directions do not pair.
    /// </summary>
    private static bool Opposes(PinDirection a, PinDirection b)
        => (a, b) is (PinDirection.Left, PinDirection.Right) or (PinDirection.Right, PinDirection.Left)
            || (a, b) is (PinDirection.Up, PinDirection.Down) or (PinDirection.Down, PinDirection.Up);

    private static Wire? WireAt(Page page, ConnectionRef reference)
    {
        foreach (ElementBase element in page.Elements)
        {
            // If several wires share the reference, the first one in page order wins.
            if (element is Wire wire && (wire.StartRef == reference || wire.EndRef == reference))
            {
                return wire;
            }
        }

        return null;
    }
}
