using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Devices;

namespace Torlalia.Engine.Plugs;

/// <summary>
/// Recognises plug-and-socket symbols with the same rule at every use site.
/// A symbol counts as a plug or socket when its identifier starts with
/// <see cref="BuiltinPlugPrefix"/>, when it is the dedicated pair
/// (<see cref="PlugSocketPairId"/>), or when it shares the built-in plug's
/// category and pin count.
/// </summary>
public static class PlugSymbols
{
    /// <summary>Identifier prefix marking a symbol as the bundled plug.</summary>
    public const string BuiltinPlugPrefix = "builtin.plug.";

    /// <summary>The dedicated plug-and-socket connection pair.</summary>
    public const string PlugSocketPairId = "builtin.connection.plug-socket";

    /// <summary>The built-in plug and socket are filed under this category.</summary>
    public const string PlugCategory = "Plugs and sockets";

    /// <summary>A plug-shaped symbol has two pins.</summary>
    public const int PlugPinCount = 2;

    /// <summary>
    /// True when the symbol behind the instance is a plug or socket under any
    /// of the three recognition paths (see the class doc): bundled-plug
    /// prefix, dedicated pair, or the built-in plug's category-and-pin-count
    /// shape.
    /// </summary>
    public static bool IsPlug(Project project, SymbolInstance instance)
    {
        // The project is needed only for the category fallback, but it is checked up front so a
        // null fails the same way on every path.
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(instance);

        // The two identifier checks run before any definition lookup, so a bundled plug is
        // recognised even when its definition cannot be resolved.
        if (instance.SymbolDefId.Value.StartsWith(BuiltinPlugPrefix, StringComparison.Ordinal))
        {
            return true;
        }

        if (string.Equals(instance.SymbolDefId.Value, PlugSocketPairId, StringComparison.Ordinal))
        {
            return true;
        }

        // A symbol without a resolvable definition, or with no pin list, is never a plug under
        // this path.
        var definition = InstanceFunction.DefinitionOf(project, instance);
        return definition is not null
            && definition.Category == PlugCategory
            && definition.Pins?.Count == PlugPinCount;
    }

    /// <summary>
    /// Every plug and socket instance as page/instance pairs. Pass <paramref name="page"/>
    /// to restrict the scan to a single page, otherwise the walk spans all pages
    /// in order.
    /// </summary>
    public static IEnumerable<(Page Page, SymbolInstance Instance)> On(Project project, Page? page = null)
    {
        ArgumentNullException.ThrowIfNull(project);

        // A given page is scanned even when it does not belong to the project; otherwise pages are
        // walked in number order.
        IEnumerable<Page> pages = page is null
            ? project.Pages.OrderBy(p => p.Number)
            : new[] { page };

        foreach (var sheet in pages)
        {
            foreach (var element in sheet.Elements)
            {
                if (element is SymbolInstance instance && IsPlug(project, instance))
                {
                    yield return (sheet, instance);
                }
            }
        }
    }
}
