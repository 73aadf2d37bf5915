using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Terminals;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// A wire end bound to a pin that the instance's symbol definition does not declare — for example
/// after the definition was replaced by one with the pin renamed or removed, or after the project was
/// edited by hand. The net still holds that pin, so nothing on the drawing shows the mismatch, and the
/// pin the symbol does have reads as unconnected.
/// </summary>
/// <remarks>
/// <para>Warning, not error: the project stays complete and consistent on its own terms.</para>
/// <para>Basis for the check: <see cref="InstanceFunction.DefinitionOf"/> — the instance's own
/// definition. Both ends of every wire are examined.</para>
/// </remarks>
public sealed class WirePinMismatchRule : IValidationRule
{
    /// <inheritdoc />
    public string Id => "wire-pin-mismatch";

    /// <inheritdoc />
    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        // Wires may end on a symbol on another page, so every instance in the project is indexed
        // first; a repeated id keeps the last instance seen.
        var bySymbol = new Dictionary<ElementId, SymbolInstance>();
        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                if (element is SymbolInstance instance)
                {
                    bySymbol[instance.Id] = instance;
                }
            }
        }

        var findings = new List<ValidationFinding>();
        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                if (element is not Wire wire)
                {
                    continue;
                }

                // Each end is checked on its own, so a wire bound wrongly at both ends gives two
                // findings.
                Examine(findings, project, bySymbol, page, wire, atStart: true);
                Examine(findings, project, bySymbol, page, wire, atStart: false);
            }
        }

        return findings;
    }

    private void Examine(
        List<ValidationFinding> findings,
        Project project,
        IReadOnlyDictionary<ElementId, SymbolInstance> instances,
        Page page,
        Wire wire,
        bool atStart)
    {
        // An unbound end, an end with no pin id, or an end on an element that is not a symbol
        // instance is left alone; other rules cover those.
        if ((atStart ? wire.StartRef : wire.EndRef) is not ConnectionRef { PinId: { } pinId } reference
            || !instances.TryGetValue(reference.ElementId, out var instance))
        {
            return;
        }

        // The instance's own definition.
        if (InstanceFunction.DefinitionOf(project, instance) is not SymbolDefinition definition)
        {
            return;
        }

        foreach (var pin in definition.Pins)
        {
            // Pin ids compare ordinally, so "A1" and "a1" are different pins.
            if (string.Equals(pin.Id, pinId, StringComparison.Ordinal))
            {
                return;
            }
        }

        var device = instance.DeviceId is { } deviceId ? project.FindDevice(deviceId) : null;
        // An instance with no device, or whose device id finds nothing, is named by the short form
        // of its symbol definition id.
        var what = device?.Tag ?? TerminalSymbols.ShortName(instance.SymbolDefId);
        var end = atStart ? "start" : "end";

        findings.Add(new ValidationFinding(
            Id,
            ValidationSeverity.Warning,
            $"The {end} of a wire {Where(page, wire, atStart)} is connected to pin \"{pinId}\" of {what}, "
            + $"which the symbol \"{instance.SymbolDefId}\" does not declare; the net "
            + "still holds that pin, so nothing on the drawing shows the connection and the pin the "
            + "symbol does have reads as unconnected.",
            page.Id,
            wire.Id,
            device?.Id));
    }

    private static string Where(Page page, Wire wire, bool atStart)
    {
        if (wire.Vertices.Count == 0)
        {
            return $"on page {page.Number}";
        }

        // The start end is at the first vertex and the end at the last; a wire with a single
        // vertex shows that same point for both ends.
        var at = atStart ? wire.Vertices[0] : wire.Vertices[^1];
        return $"on page {page.Number} at {at} mm";
    }
}
