using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine.Connectivity;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Reports a net that carries wires instructing <b>different</b> wire numbers —
/// one potential, conflicting instructions about it.
/// </summary>
/// <remarks>
/// <para>
/// A net is one electrical potential, so numbers are compared only on wires <i>inside</i>
/// one net; numbers of separate nets are never pooled.
/// </para>
/// <para>
/// A wire carrying no number contributes nothing — an unnumbered leg beside a numbered one
/// is not a conflict.
/// </para>
/// <para>
/// One finding per conflicted net, anchored at the first numbered wire of the first page
/// (elements in stored order) that carries one of its numbers, naming the numbers.
/// <see cref="ValidationSeverity.Warning"/>.
/// </para>
/// </remarks>
public sealed class ConflictingWireNumbersRule : IValidationRule
{
    private readonly ConnectivityEngine _connectivity;

    public ConflictingWireNumbersRule(ConnectivityEngine connectivity)
        => _connectivity = connectivity;

    public string Id => "conflicting-wire-numbers";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        // The engine is bound to exactly one project; checking another would pair wires with
        // nets that are not theirs. The guard makes the mistake a message instead of a misread.
        if (!ReferenceEquals(project, _connectivity.Project))
        {
            throw new ArgumentException(
                "Checked project is not the one this rule's connectivity engine is bound to.",
                nameof(project));
        }

        var carried = new Dictionary<NetId, Carried>();
        var order = new List<NetId>();

        foreach (Page page in project.Pages)
        {
            foreach (ElementBase element in page.Elements)
            {
                // Unnumbered and whitespace-only numbers are skipped before the net lookup, so
                // such wires never create a net entry or an anchor.
                if (element is not Wire wire || string.IsNullOrWhiteSpace(wire.WireNumber))
                {
                    continue;
                }

                // A wire with no net is ignored rather than treated as its own potential.
                Net? net = _connectivity.NetOf(wire.Id);
                if (net is null)
                {
                    continue;
                }

                // The anchor is the first numbered wire met in page order, then element order,
                // within that net.
                if (!carried.TryGetValue(net.Id, out Carried? data))
                {
                    carried[net.Id] = data = new Carried(page, wire.Id);
                    // Keeping a separate order list makes findings follow document order rather
                    // than dictionary enumeration order.
                    order.Add(net.Id);
                }

                // Compared case-insensitively: "A1" and "a1" count as the same number.
                data.Add(wire.WireNumber);
            }
        }

        var findings = new List<ValidationFinding>();
        foreach (NetId id in order)
        {
            Carried data = carried[id];
            // One distinct number, repeated any number of times, is consistent; two or more is a
            // conflict.
            if (data.Numbers.Count < 2)
            {
                continue;
            }

            findings.Add(new ValidationFinding(
                Id,
                ValidationSeverity.Warning,
                $"Net {id} on page {data.Page.Number} carries {data.Numbers.Count} different wire " +
                $"numbers: {string.Join(", ", data.Numbers.Select(number => $"\"{number}\""))}. " +
                "A net is one potential, so its wires cannot say two things.",
                data.Page.Id,
                data.Wire));
        }

        return findings;
    }

    /// <summary>One net's numbers as carried so far, in first-seen (document) order.</summary>
    private sealed class Carried
    {
        /// <summary>
        /// The set removes case-insensitive duplicates while the list keeps the first spelling
        /// seen, so "A1" then "a1" prints as "A1".
        /// </summary>
        private readonly HashSet<string> _seen = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _numbers = new();

        public Carried(Page page, ElementId wire)
        {
            Page = page;
            Wire = wire;
        }

        internal Page Page { get; }
        internal ElementId Wire { get; }
        internal IReadOnlyList<string> Numbers => _numbers;

        internal void Add(string number)
        {
            if (_seen.Add(number))
            {
                _numbers.Add(number);
            }
        }
    }
}
