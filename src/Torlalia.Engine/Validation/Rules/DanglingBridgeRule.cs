using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.Terminals;
using System;
using System.Collections.Generic;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a comb bridge that joins nothing: a <see cref="Terminal.JumperToNext"/> on a position with
/// no same-level partner after it, or a <see cref="Terminal.JumperToNextLevel"/> on a level with no
/// partner above it.
/// </summary>
/// <remarks>
/// A bridge the geometry cannot honour is a connection the schedule does not make — the live side
/// of such a pair is a potential of its own — which makes this an error, not a tidiness note.
/// </remarks>
public sealed class DanglingBridgeRule : IValidationRule
{
    private const string Joins = "The bridge joins nothing, so the schedule treats this terminal as a potential of its own.";

    public string Id => "dangling-bridge";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        List<ValidationFinding> findings = new();
        foreach (TerminalStrip strip in project.TerminalStrips)
        {
            IReadOnlyList<TerminalBlock> blocks = TerminalBlocks.Of(strip);
            foreach (TerminalBlock block in blocks)
            {
                // A block is the last position when no block follows its index; this only picks
                // the wording of the message, the partner lookup alone decides whether a finding
                // is raised.
                bool lastPosition = block.Position + 1 >= blocks.Count;
                for (int level = 0; level < block.Levels.Count; level++)
                {
                    Terminal terminal = block.Levels[level];
                    // Levels are stored from zero but the partner lookups and the message take
                    // one-based level numbers, so index 0 is level 1.
                    int number = level + 1;

                    // Both bridge directions are checked on their own, so one terminal that
                    // carries both dangling bridges yields two separate findings.
                    if (terminal.JumperToNext &&
                        TerminalBlocks.HorizontalPartner(blocks, block, number) is null)
                    {
                        string why = lastPosition
                            ? "it is the last position on the rail"
                            : $"that position has no level {number}";
                        findings.Add(new ValidationFinding(
                            Id,
                            ValidationSeverity.Error,
                            $"{Name(strip, terminal)} carries a comb bridge to the next position, but " +
                            $"{why}. {Joins}",
                            StripId: strip.Id));
                    }

                    if (terminal.JumperToNextLevel &&
                        TerminalBlocks.VerticalPartner(block, number) is null)
                    {
                        // Either way the bridge has no level above it; the single-level case is
                        // named apart only so the message reads naturally.
                        string why = block.IsSingleLevel
                            ? "it is a single-level terminal with no level above it"
                            : "it is the top level of its block";
                        findings.Add(new ValidationFinding(
                            Id,
                            ValidationSeverity.Error,
                            $"{Name(strip, terminal)} carries a bridge to the next level, but " +
                            $"{why}. {Joins}",
                            StripId: strip.Id));
                    }
                }
            }
        }

        return findings;
    }

    private static string Name(TerminalStrip strip, Terminal terminal) => $"Terminal {strip.Tag}:{terminal.Number}";
}
