using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Canvas;

/// <summary>
/// Which page symbols of one multi-unit device are linked by the schematic's unit-group cue, and in what order
/// (design-principles #14). Linkage follows identity, never the reference suffix: a user may re-letter a section.
/// </summary>
public static class SymbolLinks
{
    /// <summary>The cue's chains for a page: the page symbols grouped by identity (device, then plug, then terminal), each group in a stable order consecutive drawn symbols can follow — ascending top edge, then left edge (tufte #5, #17).</summary>
    public static IReadOnlyList<IReadOnlyList<Point2D>> Segments(Page page)
    {
        ArgumentNullException.ThrowIfNull(page);
        List<SymbolInstance> symbols = page.Elements.OfType<SymbolInstance>().ToList();
        List<IReadOnlyList<Point2D>> chains = [];
        // One symbol may join up to three groups, by device, plug and terminal, each drawn as its
        // own chain.
        Collect(chains, symbols.Where(symbol => symbol.DeviceId is not null), symbol => symbol.DeviceId!.Value);
        Collect(chains, symbols.Where(symbol => symbol.Plug is not null), symbol => symbol.Plug!);
        Collect(chains, symbols.Where(symbol => symbol.Terminal is not null), symbol => symbol.Terminal!);
        return chains;
    }

    private static void Collect<TKey>(List<IReadOnlyList<Point2D>> chains, IEnumerable<SymbolInstance> symbols, Func<SymbolInstance, TKey> identity)
    {
        foreach (var group in symbols.GroupBy(identity))
        {
            // Only positions are kept; sorting by Y then X makes the chain order stable across
            // redraws.
            List<Point2D> chain = group.Select(symbol => symbol.Placement.At).OrderBy(at => at.Y).ThenBy(at => at.X).ToList();
            // A group of one symbol has nothing to link and draws no chain.
            if (chain.Count >= 2)
            {
                chains.Add(chain);
            }
        }
    }
}
