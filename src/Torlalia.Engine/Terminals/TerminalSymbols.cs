using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Plugs;

namespace Torlalia.Engine.Terminals;

/// <summary>
/// <para>Which instances are terminals at all: an instance of the builtin
/// terminal family (<see cref="BuiltinTerminalPrefix"/>), or a non-plug
/// instance whose definition has the <see cref="TerminalCategory"/>
/// category and exactly <see cref="TerminalPinCount"/> pins. Plugs
/// (<see cref="PlugSymbols.IsPlug"/>) share that category and pin count
/// and are excluded explicitly.</para>
/// </summary>
public static class TerminalSymbols
{
    /// <summary>The builtin terminal family's symbol id prefix.</summary>
    public const string BuiltinTerminalPrefix = "builtin.terminal.";

    /// <summary>The category terminal definitions declare.</summary>
    public const string TerminalCategory = "Terminals, wiring, connections";

    /// <summary>Exactly two pins — one per terminal side.</summary>
    public const int TerminalPinCount = 2;

    /// <summary>
    /// <para>Whether <paramref name="instance"/> is a terminal: a builtin
    /// terminal by id prefix, otherwise a non-plug whose definition matches
    /// <see cref="TerminalCategory"/> and <see cref="TerminalPinCount"/>.</para>
    /// </summary>
    public static bool IsTerminal(Project project, SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(instance);

        // The builtin family is accepted by id prefix alone, before any plug or definition check,
        // so it needs no resolvable definition.
        if (instance.SymbolDefId.Value.StartsWith(BuiltinTerminalPrefix, StringComparison.Ordinal))
            return true;

        // Plugs share the terminal category and pin count, so they must be ruled out before the
        // definition test.
        if (PlugSymbols.IsPlug(project, instance))
            return false;

        SymbolDefinition? definition = InstanceFunction.DefinitionOf(project, instance);
        // A null definition yields false through the null-conditional comparison; a pin count
        // other than two is also rejected.
        return definition?.Category == TerminalCategory && definition.Pins is { Count: TerminalPinCount };
    }

    /// <summary>
    /// <para>Every terminal instance with its page: the given page's
    /// elements or, with no page given, every page's elements in
    /// page-number order.</para>
    /// </summary>
    public static IEnumerable<(Page Page, SymbolInstance Instance)> On(Project project, Page? page = null)
    {
        ArgumentNullException.ThrowIfNull(project);

        // With no page given, pages are walked in page-number order, so output is grouped by page
        // in ascending number.
        IEnumerable<Page> pages = page is not null
            ? [page]
            : project.Pages.OrderBy(static p => p.Number);

        foreach (Page sheet in pages)
        {
            foreach (ElementBase element in sheet.Elements)
            {
                // Only SymbolInstance elements are tested; other elements on a page are skipped
                // silently.
                if (element is SymbolInstance instance && IsTerminal(project, instance))
                    yield return (sheet, instance);
            }
        }
    }

    /// <summary>
    /// <para>Which of <paramref name="definition"/>'s pins is the given
    /// <paramref name="side"/>: the conventional id (<c>"1"</c>/<c>"2"</c>)
    /// when there is no definition or the definition declares it; otherwise,
    /// for a two-pin definition, the first declared pin is the internal side
    /// and the second the external one; any other pin count returns
    /// <see langword="null"/>.</para>
    /// </summary>
    public static string? PinIdFor(SymbolDefinition? definition, TerminalSide side)
    {
        // With no definition there is nothing to check against, so the conventional id is returned
        // unverified.
        string preferred = TerminalSideConvention.PinIdOf(side);
        if (definition is null)
            return preferred;

        foreach (Pin pin in definition.Pins)
        {
            // A declared conventional id wins regardless of its position among the pins, even when
            // the pin count is not two.
            if (string.Equals(pin.Id, preferred, StringComparison.Ordinal))
                return preferred;
        }

        // Without the conventional id, positional mapping is only defined for exactly two pins;
        // otherwise the side is unresolved and the caller sees null.
        if (definition.Pins.Count != TerminalPinCount)
            return null;

        // Declared order decides: index 0 is internal, index 1 external, e.g. pins "A","B" give
        // internal "A".
        return definition.Pins[side == TerminalSide.Internal ? 0 : 1].Id;
    }

    /// <summary>
    /// <para>A symbol's short display name — everything after the first dot
    /// of its id, or the whole id when there is no dot or nothing follows
    /// it.</para>
    /// </summary>
    public static string ShortName(SymbolDefId symbolDefId)
    {
        string value = symbolDefId.Value;
        int dot = value.IndexOf('.', StringComparison.Ordinal);
        // "builtin.terminal.x" gives "terminal.x"; "abc." and "abc" both stay whole, since nothing
        // follows the dot or there is none.
        return dot >= 0 && dot < value.Length - 1 ? value[(dot + 1)..] : value;
    }
}
