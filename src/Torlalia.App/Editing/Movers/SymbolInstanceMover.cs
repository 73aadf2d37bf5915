/*
 * Moves symbol instances by translating only the placement point, so rotation and offset carry
 * over. It finds where a pin reference ends up after a drag by applying the moved placement to the
 * pin's position in the symbol definition.
 */
using System.Linq;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Movers;

public sealed class SymbolInstanceMover : IElementMover
{
    public Type ElementType => typeof(SymbolInstance);

    public Point2D AnchorOf(ElementBase element) => ((SymbolInstance)element).Placement.At;

    public IPlannedMove Plan(ElementBase element, Point2D deltaMm)
    {
        var instance = (SymbolInstance)element;
        // Translate the placement point. The offset and rotation survive.
        return new PlacementChange(instance.Id, Moved(instance, deltaMm));
    }

    public Point2D? EndTarget(ElementBase element, ConnectionRef reference, PageContext ctx, Point2D deltaMm)
    {
        // Only pin references get a target; a reference to the instance itself yields null.
        if (reference.PinId is not { } pinId)
            return null;

        var instance = (SymbolInstance)element;
        // Pins come from the symbol definition (`SymbolDefId`).
        var def = ctx.ResolveSymbol(instance.SymbolDefId);
        var pin = def.Pins.FirstOrDefault(p => p.Id == pinId);
        // A pin id that the definition lacks gives null rather than a point.
        if (pin is null)
            return null;

        return Moved(instance, deltaMm).Apply(pin.At);
    }

    private static Placement Moved(SymbolInstance instance, Point2D deltaMm)
    {
        return instance.Placement.MovedTo(instance.Placement.At + deltaMm);
    }
}
