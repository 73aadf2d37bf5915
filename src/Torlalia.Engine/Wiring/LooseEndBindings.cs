using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Wiring;

/// <summary>
/// One wire end that a symbol instance drops onto: the wire endpoint and the pin it lands on.
/// </summary>
public readonly record struct LooseEndBinding(ElementId WireId, bool AtStart, ConnectionRef Reference, Point2D At);

/// <summary>
/// Computes wire-end ↔ pin bindings for a placed symbol instance from the page geometry.
/// </summary>
public static class LooseEndBindings
{
    /// <summary>Tolerance, in model mm, for a wire endpoint landing on a pin.</summary>
    public const double ToleranceMm = 0.01;

    /// <summary>
    /// Every (wire endpoint, pin) pair at <paramref name="instance"/> where the wire endpoint is
    /// coincident with a pin and not already bound.
    /// </summary>
    public static IReadOnlyList<LooseEndBinding> ForInstance(
        Project project, Page page, SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(page);
        ArgumentNullException.ThrowIfNull(instance);

        // A definition not embedded in the project yields no bindings rather than an error.
        if (!project.EmbeddedSymbols.TryGetValue(instance.SymbolDefId, out SymbolDefinition? definition))
        {
            return Array.Empty<LooseEndBinding>();
        }

        List<LooseEndBinding> bindings = new List<LooseEndBinding>();

        foreach (Pin pin in definition.Pins)
        {
            // Pin positions are mapped through the instance placement before comparing with wire
            // vertices.
            Point2D placed = instance.Placement.Apply(pin.At);
            foreach (ElementBase element in page.Elements)
            {
                // A wire needs at least two vertices to have separate start and end points;
                // shorter wires are skipped.
                if (element is not Wire wire || wire.Vertices.Count < 2)
                {
                    continue;
                }

                // Ends that already carry a reference are left alone. Start and end are checked
                // separately, so one wire can bind both ends. The tolerance is inclusive: an end
                // exactly 0.01 mm away still binds.
                if (!wire.StartRef.HasValue && placed.DistanceTo(wire.Vertices[0]) <= ToleranceMm)
                {
                    bindings.Add(new LooseEndBinding(wire.Id, true,
                        ConnectionRef.ToPin(instance.Id, pin.Id), placed));
                }

                if (!wire.EndRef.HasValue && placed.DistanceTo(wire.Vertices[^1]) <= ToleranceMm)
                {
                    bindings.Add(new LooseEndBinding(wire.Id, false,
                        ConnectionRef.ToPin(instance.Id, pin.Id), placed));
                }
            }
        }

        return bindings;
    }
}
