using System;
using System.Collections.Generic;
using System.Linq;
using Torlalia.App.Library;
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Plc;

namespace Torlalia.App.Views.Plc;

/// <summary>
/// Read-only helpers for the PLC entry screens.
///
/// This file deliberately does not create project data, instances, wires, or electrical rules.
/// The entry screen uses these helpers to find PLC devices and describe the PLC-marked symbols
/// that already exist in the library and project.
/// </summary>
public static class PlcChannels
{
    /// <summary>
    /// Used when no PLC symbol in the library has a non-blank default class key, including when the
    /// library has no PLC symbols.
    /// </summary>
    private const string FallbackClassKey = "A";

    // ---- library facts: cached, and invalidated when the library changes -----------

    private sealed record LibraryFacts(HashSet<SymbolDefId> ChannelSymbols, string ClassKey);

    /// <summary>
    /// A cached read of which library symbols are PLC markers and which class
    /// their symbols file under. Both answers depend on the current library,
    /// so the cache is rebuilt when the library changes.
    /// </summary>
    private static Lazy<LibraryFacts> _facts = new(ReadLibrary);

    /// <summary>
    /// Drop the cached library facts, so the next question reads the current
    /// library rather than a stale one.
    /// </summary>
    public static void InvalidateLibraryFacts() =>
        _facts = new Lazy<LibraryFacts>(ReadLibrary);

    /// <summary>
    /// The class new channel symbols are filed under: the first default class
    /// key among the library's PLC symbols, or the fallback when none has one.
    /// Cached.
    /// </summary>
    public static string ClassKey => _facts.Value.ClassKey;

    public static bool IsChannelSymbol(SymbolDefId id)
    {
        // Reads the cached set, so the answer can lag a library change until
        // InvalidateLibraryFacts runs.
        return _facts.Value.ChannelSymbols.Contains(id);
    }

    /// <summary>
    /// A placed point is a PLC channel when its function has the PLC
    /// function-slot kind, or when it has no function definition and its
    /// symbol is a PLC channel symbol.
    /// </summary>
    public static bool IsChannelPoint(Project project, SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(instance);

        // A function kind of Plc decides this on its own, whatever the symbol is.
        if (InstanceFunction.KindOf(project, instance) == FunctionSlotKind.PlcChannel)
        {
            return true;
        }

        // The library symbol set is consulted only when there is no function definition. A
        // definition of another kind returns false even if the symbol is a PLC channel symbol.
        return InstanceFunction.DefinitionOf(project, instance) is null
            && IsChannelSymbol(instance.SymbolDefId);
    }

    public static bool IsPlcDevice(Device device)
    {
        ArgumentNullException.ThrowIfNull(device);
        foreach (FunctionSlot slot in device.FunctionSlots)
        {
            if (slot.Kind == FunctionSlotKind.PlcChannel)
            {
                return true;
            }
        }

        return false;
    }

    public static IReadOnlyList<Device> DevicesOf(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var devices = new List<Device>();
        // Returns a new list on each call, so callers may hold it across project edits without it
        // changing.
        devices.AddRange(project.Devices.Where(IsPlcDevice));
        return devices;
    }

    public static IReadOnlyList<FunctionSlot> ChannelsOf(Device device)
    {
        ArgumentNullException.ThrowIfNull(device);
        var slots = new List<FunctionSlot>();
        slots.AddRange(device.FunctionSlots.Where(slot => slot.Kind == FunctionSlotKind.PlcChannel));
        return slots;
    }

    /// <summary>
    /// The PLC pattern keys a symbol may carry: the keys in the project's PLC
    /// pattern list that appear among the symbol's keywords, ignoring case.
    /// </summary>
    public static IReadOnlyList<string> WantedKinds(Project project, SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(instance);

        SymbolDefinition? definition = InstanceFunction.DefinitionOf(project, instance);
        if (definition is null)
        {
            return Array.Empty<string>();
        }

        var keys = new List<string>();
        // Results follow the project's pattern order, not the keyword order. A key listed twice in
        // the patterns appears twice here.
        keys.AddRange(project.Settings.PlcAddressPatterns.Select(pattern => pattern.Key)
            .Where(key => definition.Keywords.Contains(key, StringComparer.OrdinalIgnoreCase)));
        return keys;
    }

    /// <summary>
    /// The rack slots a device's channels occupy, from their parsed channel ids.
    /// Channels whose ids do not parse are skipped.
    /// </summary>
    public static IReadOnlyCollection<int> OccupiedRackSlots(Device device)
    {
        ArgumentNullException.ThrowIfNull(device);
        var slots = new HashSet<int>();
        foreach (FunctionSlot channel in ChannelsOf(device))
        {
            if (PlcChannelId.TryParse(channel.Id, out int rackSlot, out _))
            {
                slots.Add(rackSlot);
            }
        }

        return slots;
    }

    public static string ModuleSummary(Device device)
    {
        var groupOrder = new List<string>();
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (FunctionSlot channel in ChannelsOf(device))
        {
            // Blank kinds are grouped together under one label instead of producing an empty group
            // name.
            string kind = string.IsNullOrWhiteSpace(channel.PlcKind) ? "unpatterned" : channel.PlcKind;
            string group = PlcChannelId.TryParse(channel.Id, out int rackSlot, out _)
                ? $"{kind} slot {rackSlot}"
                : kind + " hand-numbered";

            // groupOrder records first appearance, so the summary keeps channel order, e.g. "DI
            // slot 2 ×3, unpatterned hand-numbered ×1". Kinds differing only in case form separate
            // groups because the comparer is ordinal.
            if (!counts.TryGetValue(group, out int n))
            {
                groupOrder.Add(group);
            }

            counts[group] = n + 1;
        }

        return string.Join(", ", groupOrder.Select(group => $"{group} ×{counts[group]}"));
    }

    public static string ChannelText(FunctionSlot slot)
    {
        ArgumentNullException.ThrowIfNull(slot);
        // Unaddressed channels still show something identifiable, e.g. "(K3, no address)"; the
        // description follows after a dash only when present.
        string label = string.IsNullOrWhiteSpace(slot.Label) ? $"({slot.Id}, no address)" : slot.Label;
        return string.IsNullOrWhiteSpace(slot.Description) ? label : $"{label} — {slot.Description}";
    }

    /// <summary>How many placed children claim this device channel.</summary>
    public static int GraphicsOn(Project project, DeviceId deviceId, string slotId,
        ElementId? except = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        return project.Pages
            .SelectMany(page => page.Elements)
            .OfType<SymbolInstance>()
            .Count(instance => instance.DeviceId == deviceId && instance.FunctionSlotId == slotId
                && (except is null || instance.Id != except));
    }

    private static LibraryFacts ReadLibrary()
    {
        IReadOnlyList<SymbolDefinition> channels = SymbolLibrary.Load().Symbols
            .Where(definition => definition.FunctionSlotKind == FunctionSlotKind.PlcChannel).ToList();

        // The first non-blank key in library order wins. Blank and whitespace keys are skipped,
        // not taken as a class.
        string? classKey = channels.Select(definition => definition.DefaultClassKey)
            .FirstOrDefault(key => !string.IsNullOrWhiteSpace(key));

        var ids = new HashSet<SymbolDefId>();
        foreach (SymbolDefId id in channels.Select(definition => definition.Id))
        {
            ids.Add(id);
        }

        return new LibraryFacts(ids, classKey ?? FallbackClassKey);
    }
}
