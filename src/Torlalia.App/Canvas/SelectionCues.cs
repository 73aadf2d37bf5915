using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Rendering;

namespace Torlalia.App.Canvas;

/// <summary>
/// The canvas's shared selection halo (tufte #5): an inflated rect for boxed elements, the polyline itself for wires
/// — which all the view's selection highlights (a single selection, links to its connections) want alike.
/// </summary>
public static class SelectionCues
{
    public static void Draw(ElementBase element, Rect2D inflatedBounds, ISchematicRenderer renderer, StrokeSpec stroke)
    {
        // A wire needs at least two vertices to trace; shorter wires fall back to the box.
        if (element is Wire { Vertices.Count: >= 2 } wire)
        {
            renderer.DrawPolyline(wire.Vertices, stroke);
        }
        else
        {
            renderer.DrawRect(inflatedBounds, stroke, fillHex: null);
        }
    }
}
