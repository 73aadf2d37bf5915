/*
 * Maps each element type to exactly one mover. CreateDefault registers the five built-in movers.
 * Lookup matches the element's exact runtime type, so an instance of a subclass of a registered
 * type finds no mover.
 */
using Torlalia.Core.Documents;

namespace Torlalia.App.Editing.Movers;

public sealed class ElementMoverRegistry
{
    private readonly Dictionary<Type, IElementMover> _movers = new();

    public static ElementMoverRegistry CreateDefault()
    {
        var registry = new ElementMoverRegistry();
        registry.Register(new SymbolInstanceMover());
        registry.Register(new JunctionMover());
        registry.Register(new TextElementMover());
        registry.Register(new PageLinkArrowMover());
        registry.Register(new LocationOutlineMover());
        return registry;
    }

    public void Register(IElementMover mover)
    {
        // A second mover for the same type throws rather than replacing the first.
        if (!_movers.TryAdd(mover.ElementType, mover))
        {
            throw new InvalidOperationException(
                "A mover for " + mover.ElementType.Name + " is already registered.");
        }
    }

    public IElementMover? For(ElementBase element) =>
        _movers.GetValueOrDefault(element.GetType());
}
