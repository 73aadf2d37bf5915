using System.Globalization;
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine.Connectivity;

namespace Torlalia.Engine.Numbering;

/// <summary>
/// Plans a project's wire numbers net by net (1.2.6): one number per net, the wire type's
/// <see cref="WireType.NumberPrefix"/> followed by a running number per prefix (series).
/// Bound to one project and its connectivity graph.
/// </summary>
public sealed class WireNumberer
{
    private readonly Project _project;
    private readonly ConnectivityEngine _nets;

    /// <exception cref="ArgumentException"><paramref name="nets"/> is bound to a different project.</exception>
    public WireNumberer(Project project, ConnectivityEngine nets)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(nets);
        if (!ReferenceEquals(project, nets.Project))
            throw new ArgumentException(
                "The connectivity engine is bound to a different project than the one being numbered.",
                nameof(nets));
        _project = project;
        _nets = nets;
    }

    /// <summary>
    /// The plan for numbering every net from <paramref name="startAt"/>. Nets are taken in page
    /// order. <see cref="WireNumberMode.FillUnnumbered"/> leaves a net that carries a number alone
    /// and numbers a bare net after the highest number its series already carries;
    /// <see cref="WireNumberMode.RenumberAll"/> renumbers every net.
    /// A net whose wires carry more than one distinct number is a conflict and is left alone.
    /// </summary>
    public WireNumberPlan PlanNumber(WireNumberMode mode, int startAt)
    {
        var wires = new Dictionary<ElementId, Wire>();
        var pageNumbers = new Dictionary<PageId, int>();
        foreach (var page in _project.Pages)
        {
            pageNumbers[page.Id] = page.Number;
            foreach (var element in page.Elements)
                if (element is Wire wire) wires[wire.Id] = wire;
        }

        var preview = new List<WireNumberChange>();
        var assignments = new List<WireNumberAssignment>();
        var conflicts = new List<WireNumberConflict>();
        var skipped = new List<SkippedNet>();
        // A series' next number is its first plus the numbers given so far.
        var series = new List<(string Prefix, int First, int Count)>();

        var nets = _nets.Nets()
            .Select(net => (Net: net, Page: net.Pages.Count > 0 && pageNumbers.TryGetValue(net.Pages[0], out var n) ? n : (int?)null))
            .OrderBy(entry => entry.Page ?? int.MaxValue);
        foreach (var (net, pageNumber) in nets)
        {
            var netWires = net.Wires.Where(wires.ContainsKey).Select(id => wires[id]).ToList();
            if (netWires.Count == 0)
            {
                skipped.Add(new SkippedNet(net.Id, pageNumber, "carries no wire to number"));
                continue;
            }

            // Numbers are told apart ignoring case, as the conflicting-wire-numbers rule does.
            var oldNumbers = netWires
                .Select(wire => wire.WireNumber)
                .Where(number => !string.IsNullOrWhiteSpace(number))
                .Select(number => number!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            var wireIds = netWires.Select(wire => wire.Id).ToList();
            if (oldNumbers.Count > 1)
            {
                conflicts.Add(new WireNumberConflict(net.Id, pageNumber, oldNumbers));
                preview.Add(new WireNumberChange(
                    pageNumber, net.Id, wireIds, oldNumbers, string.Join(", ", oldNumbers), false, true));
                continue;
            }

            string newNumber;
            if (mode == WireNumberMode.FillUnnumbered && oldNumbers.Count == 1)
            {
                newNumber = oldNumbers[0];
            }
            else
            {
                // The net's series is the wire type of its first wire.
                var typeId = netWires[0].Style.WireTypeId;
                if (_project.Settings.FindWireType(typeId) is not { } type)
                {
                    skipped.Add(new SkippedNet(
                        net.Id, pageNumber, $"its wire type \"{typeId}\" is not in the project's wire table"));
                    continue;
                }

                var prefix = type.NumberPrefix;
                int index = series.FindIndex(entry => entry.Prefix == prefix);
                if (index < 0)
                {
                    series.Add((prefix, mode == WireNumberMode.RenumberAll
                        ? startAt
                        : Math.Max(startAt, HighestNumber(wires.Values, prefix) + 1), 0));
                    index = series.Count - 1;
                }
                var (_, first, count) = series[index];
                newNumber = prefix + (first + count).ToString(CultureInfo.InvariantCulture);
                series[index] = series[index] with { Count = count + 1 };
            }

            // Fill writes only a bare net's wires; renumbering rewrites every wire that says otherwise.
            var targets = netWires
                .Where(wire => mode == WireNumberMode.RenumberAll
                    ? !string.Equals(wire.WireNumber, newNumber, StringComparison.Ordinal)
                    : oldNumbers.Count == 0)
                .ToList();
            assignments.AddRange(targets.Select(wire => new WireNumberAssignment(wire.Id, newNumber)));
            preview.Add(new WireNumberChange(
                pageNumber, net.Id, wireIds, oldNumbers, newNumber, targets.Count > 0, false));
        }

        return new WireNumberPlan(
            mode, startAt, preview, assignments, conflicts, skipped,
            series.Select(entry => new WireNumberSeries(entry.Prefix, entry.First, entry.Count)).ToList());
    }

    /// <summary>The highest running number any wire carries in the series; 0 for none.</summary>
    private static int HighestNumber(IEnumerable<Wire> wires, string prefix)
    {
        var highest = 0;
        foreach (var wire in wires)
        {
            var number = wire.WireNumber;
            if (number is null || !number.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                continue;
            var digits = number.AsSpan(prefix.Length);
            if (digits.Length > 0 && int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out var parsed))
                highest = Math.Max(highest, parsed);
        }
        return highest;
    }
}
