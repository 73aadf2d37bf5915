namespace Torlalia.Engine.Devices;

using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;

/// <summary>
/// Resolution of a placed symbol to its function — the embedded
/// <see cref="SymbolDefinition"/> it renders as, or the device function slot
/// it references — SPEC §17, §13.
/// </summary>
public static class InstanceFunction
{
    /// <summary>
    /// The symbol definition a placed instance renders as, fetched from the
    /// project's embedded symbols by id; <c>null</c> when the id resolves to
    /// none.
    /// </summary>
    public static SymbolDefinition? DefinitionOf(Project project, SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(instance);

        // When the id is not in the embedded symbols, the result is null, which sends KindOf on to
        // the device slot.
        return project.EmbeddedSymbols.TryGetValue(instance.SymbolDefId, out SymbolDefinition? definition)
            ? definition
            : null;
    }

    /// <summary>
    /// The embedded definition's <see cref="SymbolDefinition.FunctionSlotKind"/>
    /// when one exists; otherwise the referenced device slot's kind; otherwise
    /// <see cref="FunctionSlotKind.Other"/> as the neutral fallback.
    /// </summary>
    public static FunctionSlotKind KindOf(Project project, SymbolInstance instance)
    {
        SymbolDefinition? definition = DefinitionOf(project, instance);
        if (definition is not null)
        {
            // The embedded definition's kind takes precedence even when the instance also
            // references a device slot.
            return definition.FunctionSlotKind;
        }

        return SlotOf(project, instance)?.Kind ?? FunctionSlotKind.Other;
    }

    /// <summary>
    /// The device function slot the instance references (owning device +
    /// function slot id), or <c>null</c> for decoration / bare symbols.
    /// </summary>
    public static FunctionSlot? SlotOf(Project project, SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(instance);

        // Both the device id and the slot id must be present; if either is missing, the instance
        // is treated as bare.
        if (instance.DeviceId is not DeviceId deviceId || instance.FunctionSlotId is not { } slotId)
        {
            return null;
        }

        // A device id that no longer resolves also gives null, the same as a slot id missing from
        // its device.
        return project.FindDevice(deviceId)?.FindSlot(slotId);
    }
}
