using System.Globalization;
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.Terminals;

namespace Torlalia.App.Views.Terminals;

/// <summary>
/// Strip tags and terminal numbers for the terminal editors: the tag a new strip is offered, the next
/// free number on a strip, and finding a strip or a row by id.
/// </summary>
public static class TerminalNumbering
{
    /// <summary>An <c>X1</c>-style tag no strip in the project has taken — the lowest free number after the stem.</summary>
    public static string SuggestStripTag(Project project, string stem = "X")
    {
        ArgumentNullException.ThrowIfNull(project);
        for (var number = 1; ; number++)
        {
            var candidate = stem + number.ToString(CultureInfo.InvariantCulture);
            // Ignoring case, as strip tags clash: "x1" takes X1.
            if (!project.TerminalStrips.Any(strip => string.Equals(strip.Tag, candidate, StringComparison.OrdinalIgnoreCase)))
                return candidate;
        }
    }

    /// <summary>The strip with that id, or null.</summary>
    public static TerminalStrip? FindStrip(Project project, StripId id)
    {
        ArgumentNullException.ThrowIfNull(project);
        return project.TerminalStrips.FirstOrDefault(strip => strip.Id == id);
    }

    /// <summary>The number after the strip's highest leading number, as Bind Unbound continues it: "3", "7.2" and "X" give "8".</summary>
    public static string NextNumber(TerminalStrip strip) =>
        (StripGenerator.HighestNumber(strip) + 1).ToString(CultureInfo.InvariantCulture);

    /// <summary>The plan's first and last new numbers: 1, 2.1, 2.2, 3 reads "1..3".</summary>
    public static string RenumberRange(RenumberStripPlan plan) =>
        $"{plan.Preview[0].NewNumber}..{plan.Preview[^1].NewNumber}";

    /// <summary>The row's rail position, from zero, or -1 when the strip does not hold it.</summary>
    public static int IndexOf(TerminalStrip strip, TerminalId id)
    {
        ArgumentNullException.ThrowIfNull(strip);
        for (var index = 0; index < strip.Terminals.Count; index++)
            if (strip.Terminals[index].Id == id)
                return index;
        return -1;
    }
}
