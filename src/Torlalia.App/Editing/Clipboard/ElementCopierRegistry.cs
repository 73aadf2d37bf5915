using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine;
using System.Diagnostics.CodeAnalysis;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>Maps each element that can be copied to the copier that captures it.</summary>
public sealed class ElementCopierRegistry
{
    private readonly Dictionary<Type, IElementCopier> _copiers = [];

    /// <summary>The registry with every supported element type already registered.</summary>
    public static ElementCopierRegistry CreateDefault()
    {
        // Registration order does not matter, since lookup is by element type and each type may
        // appear only once.
        ElementCopierRegistry registry = new();
        registry.Register(new SymbolInstanceCopier());
        registry.Register(new WireCopier());
        registry.Register(new JunctionCopier());
        registry.Register(new TextElementCopier());
        registry.Register(new PageLinkArrowCopier());
        registry.Register(new LocationOutlineCopier());
        return registry;
    }

    /// <summary>Registers a copier; throws if one is already registered for the element type.</summary>
    public void Register(IElementCopier copier)
    {
        // TryAdd keeps the first copier, so a duplicate registration fails loudly instead of
        // silently replacing one.
        if (!_copiers.TryAdd(copier.ElementType, copier))
            throw new InvalidOperationException($"A copier for {copier.ElementType.Name} is already registered.");
    }

    /// <summary>Captures <paramref name="element"/> as a clipboard record, or false when that element type has no copier.</summary>
    public bool TryCapture(ElementBase element, PageContext ctx, [MaybeNullWhen(false)] out IClipboardItem item)
    {
        // Lookup uses the exact runtime type, so a subclass of a registered element type finds no
        // copier and is skipped.
        if (_copiers.TryGetValue(element.GetType(), out IElementCopier? copier))
        {
            item = copier.Capture(element, ctx);
            return true;
        }

        item = null;
        return false;
    }
}
