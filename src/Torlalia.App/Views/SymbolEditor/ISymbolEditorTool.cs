using System.Windows.Input;
using Torlalia.Core.Geometry;
using Torlalia.Rendering;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// One way of editing a symbol: the user mouses down, drags and mouses up, and the tool works through
/// <see cref="ISymbolEditorContext"/>.
/// </summary>
public interface ISymbolEditorTool
{
    public string Name { get; }

    /// <summary>Shown on the status line while the tool is active and waiting.</summary>
    public string StatusHint { get; }

    public void OnMouseDown(ISymbolEditorContext ctx, Point2D atMm);
    public void OnMouseMove(ISymbolEditorContext ctx, Point2D atMm);
    public void OnMouseUp(ISymbolEditorContext ctx, Point2D atMm);
    public void Cancel(ISymbolEditorContext ctx);

    /// <summary>Keys the tool acts on while it is running, returning <c>true</c> when the key was handled.
    /// <para>Default: nothing is handled.</para></summary>
    bool OnKey(ISymbolEditorContext ctx, Key key) => false;

    /// <summary>Draws the tool's own preview on the canvas.</summary>
    void DrawGhost(ISymbolEditorContext ctx, ISchematicRenderer renderer) { }
}
