/*
 * Groups every numbered wire that belongs to a net by its wire number, ignoring case. It warns
 * once for each number found on two or more distinct nets. Pages and elements are walked in
 * drawing order, so findings follow the order in which each number first appears. Each finding
 * points at the earliest wire seen for that number.
 */
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Connectivity;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags one wire number carried by more than one separate net, which is the
/// symmetric opposite of <see cref="ConflictingWireNumbersRule"/>: one net
/// carrying two different numbers. Together the two rules enforce a strict
/// one-to-one mapping between wire numbers and nets.
/// </summary>
public sealed class DuplicateWireNumberRule : IValidationRule
{
    private readonly ConnectivityEngine connectivity;

    public DuplicateWireNumberRule(ConnectivityEngine connectivity)
    {
        this.connectivity = connectivity;
    }

    public string Id => "duplicate-wire-number";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // Nets are looked up through the engine, so the checked project must be the very instance
        // the engine holds, not an equal copy.
        if (!ReferenceEquals(project, connectivity.Project))
        {
            throw new ArgumentException(
                "Checked project is not the one this rule's connectivity engine is bound to.", nameof(project));
        }

        // With case ignored, "W12" and "w12" count as one number.
        var bearersByNumber = new Dictionary<string, List<Bearer>>(StringComparer.OrdinalIgnoreCase);
        var numbersInOrder = new List<string>();

        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                if (element is not Wire wire)
                {
                    continue;
                }

                var number = wire.WireNumber;
                if (string.IsNullOrWhiteSpace(number))
                {
                    continue;
                }

                // A wire the engine places in no net has no potential to compare, so it is
                // skipped.
                var net = connectivity.NetOf(wire.Id);
                if (net is null)
                {
                    continue;
                }

                if (!bearersByNumber.TryGetValue(number, out var bearers))
                {
                    bearers = [];
                    bearersByNumber[number] = bearers;
                    numbersInOrder.Add(number);
                }

                // A net is recorded once per number. For example, wires numbered 5 on nets A, A
                // and B give two bearers and one finding.
                if (!bearers.Any(bearer => bearer.Net == net.Id))
                {
                    bearers.Add(new Bearer(net.Id, page, wire.Id));
                }
            }
        }

        var findings = new List<ValidationFinding>();
        foreach (var number in numbersInOrder)
        {
            var bearers = bearersByNumber[number];
            // A number on a single net, however many wires carry it, is correct.
            if (bearers.Count < 2)
            {
                continue;
            }

            var first = bearers[0];
            var describedNets = string.Join(", ",
                bearers.Select(bearer => $"{bearer.Net} on page {bearer.Page.Number}"));
            findings.Add(new ValidationFinding(Id, ValidationSeverity.Warning,
                $"Wire number \"{number}\" is carried by {bearers.Count} different nets: {describedNets}. " +
                "One number names one potential, so a wire schedule cannot tell these apart.",
                first.Page.Id, first.Wire));
        }

        return findings;
    }

    private readonly record struct Bearer(NetId Net, Page Page, ElementId Wire);
}
