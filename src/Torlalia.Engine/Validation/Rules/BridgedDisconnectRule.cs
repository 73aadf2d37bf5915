using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.Terminals;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Reports a bridged terminal group that carries a disconnect terminal.
/// </summary>
/// <remarks>
/// The schedule reports a bridged group as one connected potential, which is what the
/// drawing shows; a disconnect terminal inside the group is what opens it. The rule does
/// not split the group — it states the coupling and leaves the judgement with the person
/// who drew the strip. The finding is <see cref="ValidationSeverity.Info"/>.
/// </remarks>
public sealed class BridgedDisconnectRule : IValidationRule
{
    public string Id => "bridged-disconnect";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var findings = new List<ValidationFinding>();

        foreach (TerminalStrip strip in project.TerminalStrips)
        {
            foreach (TerminalBridgeGroup group in TerminalBridges.Of(strip))
            {
                // Unbridged groups are skipped, so a lone disconnect terminal is never reported.
                if (!group.IsBridged)
                {
                    continue; // a group of one is a terminal, not a potential
                }

                // Labels take the form "strip tag:terminal number", for example "X1:4".
                var knives = group.Terminals
                    .Where(t => t.Kind == TerminalKind.Disconnect)
                    .Select(t => $"{strip.Tag}:{t.Number}")
                    .ToList();

                if (knives.Count == 0)
                {
                    continue; // an ordinary bridge
                }

                // Every terminal of the group is listed, disconnect ones included, so the reader
                // sees the whole potential.
                IEnumerable<string> legs = group.Terminals.Select(t => $"{strip.Tag}:{t.Number}");
                findings.Add(new ValidationFinding(
                    Id,
                    ValidationSeverity.Info,
                    $"The bridged group {string.Join(", ", legs)} runs through " +
                    $"{(knives.Count == 1 ? "disconnect terminal" : "disconnect terminals")} " +
                    $"{string.Join(", ", knives)}. The schedule reports the group as one potential, " +
                    "which is what the drawing shows; opening the knife splits it.",
                    StripId: strip.Id));
            }
        }

        return findings;
    }
}
