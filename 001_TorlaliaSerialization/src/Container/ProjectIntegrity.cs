using Torlalia.Core.Documents;

namespace Torlalia.Serialization.Container;

/// <summary>Whole-model checks run by <see cref="ProjectWriter"/> before a save and by
/// <see cref="ProjectReader"/> after an open.</summary>
internal static class ProjectIntegrity
{
    /// <summary>Every placed symbol must be embedded, so the file opens on a machine without the
    /// library.</summary>
    public static void ValidateSelfContainment(Project project, string operation)
    {
        List<string> missing = project.Pages
            .SelectMany(page => page.Elements.OfType<SymbolInstance>())
            .Select(instance => instance.SymbolDefId)
            .Where(id => !project.EmbeddedSymbols.ContainsKey(id))
            .Select(id => id.Value)
            .Distinct(StringComparer.Ordinal)
            .Order(StringComparer.Ordinal)
            .ToList();
        if (missing.Count > 0)
        {
            throw new ProjectFormatException(
                $"Cannot {operation} the project: placed symbols are not embedded: {string.Join(", ", missing)}.");
        }
    }

    /// <summary>Unique ids, and wire ends and device, slot, strip, terminal and plug bindings that
    /// point at things that exist.</summary>
    public static void Validate(Project project)
    {
        List<string> problems = new();
        Duplicates("page", project.Pages.Select(p => p.Id.ToString()), problems);
        Duplicates("element", project.Pages.SelectMany(p => p.Elements).Select(e => e.Id.ToString()), problems);
        Duplicates("device", project.Devices.Select(d => d.Id.ToString()), problems);
        Duplicates("terminal strip", project.TerminalStrips.Select(s => s.Id.ToString()), problems);
        Duplicates("terminal", project.TerminalStrips.SelectMany(s => s.Terminals).Select(t => t.Id.ToString()), problems);
        Duplicates("plug", project.Plugs.Select(p => p.Id.ToString()), problems);

        foreach (Page page in project.Pages)
        {
            foreach (ElementBase element in page.Elements)
            {
                if (element is Wire wire)
                {
                    foreach (ConnectionRef? end in new[] { wire.StartRef, wire.EndRef })
                    {
                        if (end is { } target && page.FindElement(target.ElementId) is null)
                            problems.Add($"Wire {wire.Id} on page {page.Number} ends on missing element {target.ElementId}.");
                    }
                }
                else if (element is SymbolInstance instance)
                {
                    CheckBindings(project, page, instance, problems);
                }
            }
        }

        if (problems.Count > 0)
        {
            throw new ProjectFormatException(
                "The project is inconsistent:" + Environment.NewLine + string.Join(Environment.NewLine, problems));
        }
    }

    private static void CheckBindings(Project project, Page page, SymbolInstance instance, List<string> problems)
    {
        string where = $"Symbol {instance.Id} on page {page.Number}";
        if (instance.DeviceId is { } deviceId)
        {
            var device = project.FindDevice(deviceId);
            if (device is null)
                problems.Add($"{where} is linked to missing device {deviceId}.");
            else if (instance.FunctionSlotId is { } slotId && device.FindSlot(slotId) is null)
                problems.Add($"{where} occupies missing slot '{slotId}' of {device.Tag}.");
        }
        if (instance.Terminal is { } terminal)
        {
            var strip = project.TerminalStrips.FirstOrDefault(s => s.Id == terminal.StripId);
            if (strip is null || strip.Terminals.All(t => t.Id != terminal.TerminalId))
                problems.Add($"{where} is bound to a missing terminal.");
        }
        if (instance.Plug is { } plug)
        {
            var target = project.FindPlug(plug.PlugId);
            if (target is null || plug.Pin < 1 || plug.Pin > target.PinCount)
                problems.Add($"{where} is bound to a missing plug pin.");
        }
    }

    private static void Duplicates(string what, IEnumerable<string> ids, List<string> problems)
    {
        foreach (var id in ids.GroupBy(id => id, StringComparer.Ordinal).Where(g => g.Count() > 1))
            problems.Add($"Duplicate {what} id {id.Key}.");
    }
}
