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

    /// <summary>Unique ids across the model.</summary>
    /// <remarks>A wire end, device, slot, terminal or plug binding whose target is gone is a state the
    /// editor itself leaves (deleting a wired symbol, removing a strip or a plug) and Check Project
    /// reports; such a project still opens, so the user can mend it.</remarks>
    public static void Validate(Project project)
    {
        List<string> problems = new();
        Duplicates("page", project.Pages.Select(p => p.Id.ToString()), problems);
        Duplicates("element", project.Pages.SelectMany(p => p.Elements).Select(e => e.Id.ToString()), problems);
        Duplicates("device", project.Devices.Select(d => d.Id.ToString()), problems);
        Duplicates("terminal strip", project.TerminalStrips.Select(s => s.Id.ToString()), problems);
        Duplicates("terminal", project.TerminalStrips.SelectMany(s => s.Terminals).Select(t => t.Id.ToString()), problems);
        Duplicates("plug", project.Plugs.Select(p => p.Id.ToString()), problems);

        if (problems.Count > 0)
        {
            throw new ProjectFormatException(
                "The project is inconsistent:" + Environment.NewLine + string.Join(Environment.NewLine, problems));
        }
    }

    private static void Duplicates(string what, IEnumerable<string> ids, List<string> problems)
    {
        foreach (var id in ids.GroupBy(id => id, StringComparer.Ordinal).Where(g => g.Count() > 1))
            problems.Add($"Duplicate {what} id {id.Key}.");
    }
}
