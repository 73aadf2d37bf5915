using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.Terminals;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a terminal strip whose block id is used by more than one separate run
/// on its rail.
/// </summary>
/// <remarks>
/// A block is a run of neighbouring terminals, so runs sharing one block id are
/// that many independent blocks rather than one block split across the rail.
/// The finding is a warning.
/// </remarks>
public sealed class NonConsecutiveBlockRule : IValidationRule
{
    public string Id => "non-consecutive-block";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();

        foreach (var strip in project.TerminalStrips)
        {
            // Each block is recorded by the id at its level 0; runs are kept in
            // rail order so the message can say where each run starts.
            var runs = new Dictionary<string, List<TerminalBlock>>(StringComparer.Ordinal);
            var idsInOrder = new List<string>();
            // TerminalBlocks.Of yields runs in rail order, so locations list in rail order.
            foreach (var block in TerminalBlocks.Of(strip))
            {
                var blockId = block.Levels[0].BlockId;
                // Runs with an empty id belong to no named block and cannot collide, so they are
                // skipped.
                if (blockId.Length == 0)
                {
                    continue;
                }

                if (!runs.TryGetValue(blockId, out var list))
                {
                    runs[blockId] = list = [];
                    idsInOrder.Add(blockId);
                }

                list.Add(block);
            }

            foreach (var blockId in idsInOrder)
            {
                var list = runs[blockId];
                // A single run for an id is the normal case.
                if (list.Count < 2)
                {
                    continue;
                }

                var locations = string.Join(", ", list.Select(block =>
                    $"{strip.Tag}:{block.Levels[0].Number}"));
                findings.Add(new ValidationFinding(Id, ValidationSeverity.Warning,
                    $"Terminal strip {strip.Tag} uses the block id \"{blockId}\" in {list.Count} separate " +
                    $"runs on the rail (starting at {locations}). A block is a run of " +
                    "neighbouring terminals, so these are that many independent blocks, each with its own " +
                    "levels — not one block split across the rail.",
                    StripId: strip.Id));
            }
        }

        return findings;
    }
}
