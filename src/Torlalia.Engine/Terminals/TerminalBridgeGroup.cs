using Torlalia.Core;
using Torlalia.Core.Devices;

namespace Torlalia.Engine.Terminals;

/// <summary>
/// One run of terminals that jumpers bridge together, in the strip's terminal order.
/// </summary>
public sealed record TerminalBridgeGroup(IReadOnlyList<Terminal> Terminals)
{
    /// <summary>True when more than one terminal rail is bridged: the rails carry one shared level.</summary>
    public bool IsBridged => Terminals.Count > 1;
}

/// <summary>
/// The bridging structure of a terminal strip: the jumpers between its terminals.
/// </summary>
public static class TerminalBridges
{
    /// <summary>
    /// <paramref name="strip"/>'s bridge groups: its blocks are joined along the horizontal jumpers a terminal's
    /// <see cref="Terminal.JumperToNext"/> lays to the block beside it, and the stacked blocks along the vertical jumpers
    /// <see cref="Terminal.JumperToNextLevel"/> lays to the terminal one level up.
    /// </summary>
    public static IReadOnlyList<TerminalBridgeGroup> Of(TerminalStrip strip)
    {
        ArgumentNullException.ThrowIfNull(strip);
        return Of(strip, TerminalBlocks.Of(strip));
    }

    /// <summary>
    /// <paramref name="strip"/>'s bridge groups, the blocks already split into <paramref name="blocks"/>.
    /// </summary>
    public static IReadOnlyList<TerminalBridgeGroup> Of(TerminalStrip strip, IReadOnlyList<TerminalBlock> blocks)
    {
        ArgumentNullException.ThrowIfNull(strip);
        ArgumentNullException.ThrowIfNull(blocks);

        // Maps each terminal id to its rail index; a duplicate id keeps the later index, so
        // jumpers on the earlier one join the later rail.
        var rails = new Dictionary<TerminalId, int>();
        for (var index = 0; index < strip.Terminals.Count; index++)
            rails[strip.Terminals[index].Id] = index;

        // One set per terminal of the strip, not per block, so every terminal ends up in exactly
        // one group, unbridged ones alone.
        var merge = new RailSets(strip.Terminals.Count);
        foreach (var block in blocks)
        {
            for (var index = 0; index < block.Levels.Count; index++)
            {
                var terminal = block.Levels[index];
                var level = index + 1;

                // The partner a jumper extends across: the next block along, or the terminal one level up. A stacked level the
                // block has none of, or the far end of the row, carries no jumper.
                if (terminal.JumperToNext)
                    Join(merge, rails, terminal, TerminalBlocks.HorizontalPartner(blocks, block, level));

                // Both jumpers are checked independently, so one terminal can join its right-hand
                // neighbour and the level above at once.
                if (terminal.JumperToNextLevel)
                    Join(merge, rails, terminal, TerminalBlocks.VerticalPartner(block, level));
            }
        }

        // The groups, in the strip's terminal order: the first terminal of each, the terminals in the strip's terminal order.
        var members = new Dictionary<int, List<Terminal>>();
        var order = new List<int>();
        for (var index = 0; index < strip.Terminals.Count; index++)
        {
            // Roots are the lowest index in each set, so a group is first seen at its earliest
            // terminal and the order list follows the strip.
            var root = merge.Find(index);
            if (!members.TryGetValue(root, out var group))
            {
                members[root] = group = [];
                order.Add(root);
            }

            group.Add(strip.Terminals[index]);
        }

        // An unbridged terminal still produces a group of one; IsBridged tells them apart.
        return [.. order.Select(root => new TerminalBridgeGroup(members[root]))];
    }

    static void Join(RailSets merge, Dictionary<TerminalId, int> rails, Terminal terminal, Terminal? partner)
    {
        // A partner or terminal missing from the strip's own list is ignored rather than throwing,
        // so blocks from another strip join nothing.
        if (partner is not null && rails.TryGetValue(terminal.Id, out var a) && rails.TryGetValue(partner.Id, out var b))
            merge.Union(a, b);
    }

    /// <summary>Union-find over the rails, the root of a rail the lowest index among them.</summary>
    sealed class RailSets
    {
        readonly int[] _parent;

        internal RailSets(int count)
        {
            _parent = new int[count];
            for (var index = 0; index < count; index++)
                _parent[index] = index;
        }

        /// <summary>Merges the sets holding the rails at <paramref name="a"/> and <paramref name="b"/>.</summary>
        internal void Union(int a, int b)
        {
            var rootA = Find(a);
            var rootB = Find(b);
            if (rootA == rootB)
            {
                return;
            }

            // Keeping the smaller index as root is what makes the group order in Of match the
            // strip order; union by rank would break that.
            if (rootA < rootB)
            {
                _parent[rootB] = rootA;
                return;
            }

            _parent[rootA] = rootB;
        }

        /// <summary>The root of the set the rail at <paramref name="index"/> belongs to.</summary>
        internal int Find(int index)
        {
            var root = index;
            while (_parent[root] != root)
            {
                root = _parent[root];
            }

            // Second pass compresses the path, pointing every rail on it straight at the root so
            // later finds stay short.
            while (_parent[index] != root)
            {
                var next = _parent[index];
                _parent[index] = root;
                index = next;
            }

            return root;
        }
    }
}
