using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Snapping;
using Torlalia.Engine.Wiring;
using Torlalia.Rendering;

namespace Torlalia.App.Tools;

// The wire tool. Each click adds a snapped point; the wire ends on the
// click that lands on a pin, a junction, a page connector or another wire,
// or on a double-click, which leaves its end loose. Each end is bound to what
// it lands on. The window keeps one instance, so every wire starts afresh.
public sealed class WireTool : ITool
{
    private const double SnapTolerancePx = 8;

    private readonly List<Point2D> _vertices = [];
    private SnapCandidate? _start;
    private Point2D _cursor;
    private bool _cursorBinds;

    public string Name => "Draw wire";

    public string StatusHint =>
        "Click to start a wire, click again for each corner; it ends on a pin, a junction, a "
        + "connector or a wire, or where you double-click. Right-click drops it, Esc stops drawing.";

    public void OnMouseDown(IToolContext ctx, Point2D atMm, bool shift)
    {
        var (at, target) = SnapAt(ctx, atMm);
        if (_vertices.Count == 0)
        {
            _vertices.Add(at);
            _start = target;
            _cursor = at;
            ctx.SetStatus("Click each corner; click a pin, a junction, a connector or a wire, or double-click, to finish.");
            ctx.InvalidateOverlay();
            return;
        }

        // A second press on the last point (the first half of a double-click) adds no zero-length leg.
        if (at == _vertices[^1])
        {
            return;
        }

        _vertices.AddRange(LegTo(_vertices[^1], at));
        if (target is not null)
        {
            Commit(ctx, target);
            return;
        }
        ctx.InvalidateOverlay();
    }

    public void OnMouseMove(IToolContext ctx, Point2D atMm)
    {
        if (_vertices.Count == 0) return;
        var (at, target) = SnapAt(ctx, atMm);
        _cursor = at;
        _cursorBinds = target is not null;
        ctx.InvalidateOverlay();
    }

    public void OnMouseUp(IToolContext ctx, Point2D atMm)
    {
    }

    /// <summary>Ends the wire at its last point, loose; a wire of one point is kept drawing.</summary>
    public void OnDoubleClick(IToolContext ctx, Point2D atMm)
    {
        if (_vertices.Count < 2) return;
        Commit(ctx, null);
    }

    public void Cancel(IToolContext ctx)
    {
        _vertices.Clear();
        _start = null;
        _cursorBinds = false;
        ctx.InvalidateOverlay();
    }

    public void DrawOverlay(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (_vertices.Count == 0) return;
        var stroke = new StrokeSpec("#2F5E8D", ctx.PixelsToMm(1.2), LineStyle.Dashed);
        renderer.DrawPolyline([.. _vertices, .. LegTo(_vertices[^1], _cursor)], stroke);

        // A square on the cursor says the next click binds the end and finishes the wire.
        if (!_cursorBinds) return;
        var half = ctx.PixelsToMm(3);
        renderer.DrawRect(new Rect2D(_cursor.X - half, _cursor.Y - half, 2 * half, 2 * half),
            new StrokeSpec("#2F8F3B", ctx.PixelsToMm(1.2), LineStyle.Solid));
    }

    // The target is the snap when an end landing there binds, else null.
    private static (Point2D At, SnapCandidate? Target) SnapAt(IToolContext ctx, Point2D atMm) =>
        ctx.Snap(atMm, ctx.PixelsToMm(SnapTolerancePx)) is { } snap
            ? (snap.Point, SnapRefs.Binds(ctx.Document.CurrentPage, snap) ? snap : null)
            : (atMm.SnappedTo(ctx.Document.Project.Settings.BaseGridMm), null);

    // A wire is orthogonal: a point off both the last point's row and column is reached along that row,
    // then down the column, through an elbow.
    private static Point2D[] LegTo(Point2D from, Point2D to) =>
        from.X == to.X || from.Y == to.Y ? [to] : [new Point2D(to.X, from.Y), to];

    // A wire started on a pin continues the style of the wire at that pin's pair (through a fuse, a
    // terminal, a contact); otherwise it takes the project's default type, the one the ribbon's
    // picker sets. An end on another wire splits it at a new junction, in the same undo step.
    private void Commit(IToolContext ctx, SnapCandidate? end)
    {
        var document = ctx.Document;
        var page = document.CurrentPage;
        ConnectionRef? endRef;
        using (document.Stack.BeginTransaction(Name))
        {
            var startRef = _start is { } start ? SnapRefs.Bind(document.Stack, page, start) : null;
            endRef = end is { } target ? SnapRefs.Bind(document.Stack, page, target) : null;
            var style = (startRef is { } from ? WireStyleContinuation.FromRef(document.Project, page, from) : null)
                ?? new WireStyle(document.Project.Settings.DefaultWireTypeId);
            document.Stack.Execute(new AddWireCommand(page.Id, _vertices.ToList(), style, startRef, endRef));
        }

        // Cleared after the commit, since the same tool draws the next wire.
        Cancel(ctx);
        ctx.SetStatus(endRef is null
            ? "Wire drawn with a loose end. Click to start the next wire."
            : "Wire drawn and connected. Click to start the next wire.");
    }
}
