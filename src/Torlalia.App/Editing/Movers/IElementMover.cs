using Torlalia.App.Documents;
using Torlalia.Core.Commands;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Movers;

/// <summary>
/// Plans a move for one element type — the per-element-type behavior of the element-move tool, the same
/// role shape as rendering's IElementRenderer and the clipboard's IElementCopier: one type,
/// one job. A mover decides WHERE an element goes; the tool decides WHEN.
/// </summary>
public interface IElementMover
{
    /// <summary>
    /// The element type this mover plans for; the move tool routes elements to movers by it.
    /// </summary>
    Type ElementType { get; }

    /// <summary>
    /// The <b>single point</b> a drag grabs the element by and a click settles on a grid vertex.
    /// One definition, so the drag and the click cannot round the same grab differently.
    /// </summary>
    Point2D AnchorOf(ElementBase element);

    /// <summary>
    /// A null plan means this element does not move by the given delta; the delta is in
    /// millimetres.
    /// </summary>
    IPlannedMove? Plan(ElementBase element, Point2D deltaMm);

    /// <summary>
    /// Where the connection point <paramref name="reference"/> names on <paramref name="element"/> would
    /// stand after a move by <paramref name="deltaMm"/> — the point a bound wire's end is steered to;
    /// <c>null</c> when the mover has none.
    /// </summary>
    Point2D? EndTarget(ElementBase element, ConnectionRef reference, Engine.PageContext ctx, Point2D deltaMm);
}
