/*
 * Builds plans for terminal strips without changing them. PlanBindUnbound gives each terminal
 * symbol with no terminal a sequential number on a strip found by tag, continuing after the
 * strip's highest leading number. PlanRenumber numbers an existing strip block by block, adding
 * dotted level suffixes to multi-level blocks. FindStripByTag and HighestNumber supply the bind
 * plan's tag casing and first number. The result records summarize each plan through derived flags
 * and ToString.
 */
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Devices;
using Torlalia.Core.Geometry;
using System.Globalization;

namespace Torlalia.Engine.Terminals;

public sealed class StripGenerator
{
    readonly Project project;

    public StripGenerator(Project project)
    {
        this.project = project;
    }

    public BindUnboundPlan PlanBindUnbound(string stripTag, Page? page = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(stripTag);
        // The lookup ignores case, so a match replaces the trimmed input with the strip's own
        // stored tag spelling.
        var normalizedTag = stripTag.Trim();
        var strip = FindStripByTag(normalizedTag);
        if (strip is not null)
            normalizedTag = strip.Tag;
        // A new strip starts at 1. For an existing strip with numbers "3", "7.2" and "X1", the
        // highest leading number is 7, so binding starts at 8.
        var first = strip is null ? 1 : HighestNumber(strip) + 1;
        // Sorting by page, then X, then Y, then the ordinal instance id gives the same numbering
        // on every run, even for symbols that share a position.
        var ordered = TerminalSymbols.On(project, page)
            .Where(placed => placed.Instance.Terminal is null)
            .OrderBy(placed => placed.Page.Number)
            .ThenBy(placed => placed.Instance.Placement.At.X)
            .ThenBy(placed => placed.Instance.Placement.At.Y)
            .ThenBy(placed => placed.Instance.Id.Value, StringComparer.Ordinal);
        var steps = new List<TerminalBindStep>();
        var number = first;
        foreach (var (resolvedPage, instance) in ordered)
        {
            steps.Add(
                new TerminalBindStep(
                    instance.Id,
                    resolvedPage.Id,
                    resolvedPage.Number,
                    instance.Placement.At,
                    number.ToString(CultureInfo.InvariantCulture)));
            number++;
        }
        // A null strip id marks the plan as one that creates a new strip.
        return new BindUnboundPlan(normalizedTag, strip?.Id, steps, first);
    }

    public RenumberStripPlan PlanRenumber(TerminalStrip strip, int startAt = 1)
    {
        ArgumentNullException.ThrowIfNull(strip);
        ArgumentOutOfRangeException.ThrowIfNegative(startAt);
        var changes = new List<(TerminalId TerminalId, string NewNumber)>(strip.Terminals.Count);
        var preview = new List<TerminalRenumberPreview>(strip.Terminals.Count);
        // The rail index counts every level terminal along the strip, while the number advances
        // once per block.
        var rail = 0;
        var number = startAt;
        foreach (var block in TerminalBlocks.Of(strip))
        {
            var text = number.ToString(CultureInfo.InvariantCulture);
            for (var level = 0; level < block.Levels.Count; level++)
            {
                var terminal = block.Levels[level];
                // With startAt 5, a three-level second block gets "6.1", "6.2" and "6.3", while a
                // single-level block would get "6".
                var newNumber = block.IsSingleLevel ? text : text + "." + (level + 1).ToString(CultureInfo.InvariantCulture);
                changes.Add((terminal.Id, newNumber));
                preview.Add(new TerminalRenumberPreview(terminal.Id, rail, terminal.Number, newNumber));
                rail++;
            }
            number++;
        }
        return new RenumberStripPlan(strip.Id, startAt, changes, preview);
    }

    public TerminalStrip? FindStripByTag(string tag)
    {
        ArgumentNullException.ThrowIfNull(tag);
        return project.TerminalStrips.FirstOrDefault(
            strip => string.Equals(strip.Tag, tag, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns 0 when the strip is empty or no terminal number starts with a digit.
    /// </summary>
    public static int HighestNumber(TerminalStrip strip)
    {
        ArgumentNullException.ThrowIfNull(strip);
        var highest = 0;
        foreach (var terminal in strip.Terminals)
        {
            var number = LeadingNumber(terminal.Number);
            if (number is int parsed)
                highest = Math.Max(highest, parsed);
        }
        return highest;
    }

    /// <summary>
    /// Reads only the leading ASCII digits. NumberStyles.None allows no sign or whitespace, so
    /// TryParse fails only when the digits overflow int, and that case yields null.
    /// </summary>
    static int? LeadingNumber(string number)
    {
        var index = 0;
        while (index < number.Length && char.IsAsciiDigit(number[index]))
            index++;
        return index > 0
            && int.TryParse(number.AsSpan(0, index), NumberStyles.None, CultureInfo.InvariantCulture, out var parsed)
            ? parsed : null;
    }
}

public sealed record BindUnboundPlan(
    string StripTag,
    StripId? StripId,
    IReadOnlyList<TerminalBindStep> Steps,
    int FirstNumber)
{
    public bool CreatesStrip => StripId is null;
    public bool IsEmpty => Steps.Count == 0;
    public override string ToString() => $"{(CreatesStrip ? "create" : "extend")} {StripTag}: {Steps.Count} terminal(s) from {FirstNumber}";
}

public sealed record DanglingTerminalInstance(
    ElementId InstanceId,
    PageId PageId,
    int PageNumber,
    Point2D At,
    string Location,
    StripId StripId,
    TerminalId TerminalId);

public sealed record RenumberStripPlan(
    StripId StripId,
    int StartAt,
    IReadOnlyList<(TerminalId TerminalId, string NewNumber)> NewNumbers,
    IReadOnlyList<TerminalRenumberPreview> Preview)
{
    /// <summary>
    /// The count is ordinal and case-sensitive, so "01" becoming "1" counts as a change. IsNoOp
    /// holds only when every new number matches the old one exactly.
    /// </summary>
    public int ChangedCount => Preview.Count(row => row.Changed);
    public bool IsNoOp => ChangedCount == 0;
    public override string ToString() => $"{Preview.Count} terminal(s) from {StartAt}, {ChangedCount} changed";
}

public sealed record TerminalRenumberPreview(
    TerminalId TerminalId,
    int RailIndex,
    string OldNumber,
    string NewNumber)
{
    public bool Changed => !string.Equals(OldNumber, NewNumber, StringComparison.Ordinal);
    public override string ToString() => OldNumber + " → " + NewNumber;
}
