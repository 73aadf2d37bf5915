using System.Windows.Input;
using Torlalia.Core.Geometry;
using Torlalia.Rendering;

namespace Torlalia.App.Tools;

// What an editing tool must be able to do: react to the mouse and keyboard,
// draw its own preview, and go away again when the user switches back to the
// pointer, leaving the page clean.
public interface ITool
{
    /// <summary>
    /// Name and StatusHint are shown to the user while the tool is active.
    /// </summary>
    string Name { get; }

    string StatusHint { get; }

    void OnMouseDown(IToolContext ctx, Point2D atMm, bool shift);

    void OnMouseMove(IToolContext ctx, Point2D atMm);

    void OnMouseUp(IToolContext ctx, Point2D atMm);

    // Esc, right-click, or the pointer picked back up mid-drag: discard
    // whatever is half-drawn and return the editor to nothing-happening.
    void Cancel(IToolContext ctx);

    /// <summary>
    /// Optional hooks default to doing nothing, so tools implement only what they use.
    /// </summary>
    void OnDoubleClick(IToolContext ctx, Point2D atMm)
    {
    }

    // Unhandled keystrokes return false and fall through to the app shortcuts.
    bool OnKey(IToolContext ctx, Key key) => false;

    // The preview a tool draws on top of the page.
    void DrawOverlay(IToolContext ctx, ISchematicRenderer renderer)
    {
    }
}
