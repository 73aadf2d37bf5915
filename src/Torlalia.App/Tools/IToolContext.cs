using Torlalia.App.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.HitTesting;
using Torlalia.Engine.Snapping;

namespace Torlalia.App.Tools;

/// <summary>
/// What the tool layer stands on — every service a built-in tool reads, isolated behind one
/// seam. No System.Windows type appears in it: canvas coordinates are mm-space points and
/// <see cref="PixelsToMm"/> carries the view scale across.
/// </summary>
public interface IToolContext
{
    /// <summary>
    /// The open document the tools read and edit; the host supplies it.
    /// </summary>
    AppDocument Document { get; }

    /// <summary>Converts a pixel-space offset into mm at the active view's scale.</summary>
    double PixelsToMm(double pixels);

    /// <summary>
    /// Runs the engine's hit test at <paramref name="atMm"/> on the page the active view paints;
    /// <c>null</c> when nothing hits.
    /// </summary>
    HitResult? HitTest(Point2D atMm, double toleranceMm);

    /// <summary>
    /// Runs the engine's snap query at <paramref name="cursorMm"/>. <paramref name="excluded"/> names what
    /// not to snap TO — a move passes the dragged instance's own id, a wire draft its uncommitted wire's.
    /// </summary>
    SnapCandidate? Snap(Point2D cursorMm, double toleranceMm, params Core.ElementId[] excluded);

    /// <summary>The view asks the host to repaint its tool overlay (rubber-band, ghosts).</summary>
    void InvalidateOverlay();

    /// <summary>
    /// The tool asks to end itself — the canvas reinstalls its pointer tool.
    /// </summary>
    void ReturnToPointer();

    /// <summary>Sets the shared status strip's prompt text.</summary>
    void SetStatus(string message);
}
