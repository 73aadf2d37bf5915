using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Geometry;
using Torlalia.Rendering;
using Torlalia.Rendering.ElementRenderers;

namespace Torlalia.App.Tools;

// The page-connector tool: one click places an arrowhead connector whose id
// pairs it across sheets; a second connector placed with the same id carries
// the wiring onto the destination sheet.
public sealed class PageLinkTool : ITool
{
    private Point2D _cursor;
    private bool _visible;
    private string? _pairId;

    public string Name => "Add page connector";

    public string StatusHint =>
        "Click to place a page connector; place a second one with the same id on the "
        + "destination sheet to carry the net across. Esc stops placing.";

    /// <summary>
    /// The first click of a pair asks for a suggested id; the second reuses it, then the pairing
    /// resets.
    /// </summary>
    public void OnMouseDown(IToolContext ctx, Point2D atMm, bool shift)
    {
        var document = ctx.Document;
        var at = atMm.SnappedTo(document.Project.Settings.BaseGridMm);
        var continuingPair = _pairId is not null;
        // The suggestion is computed from the project each time, so a fresh link never reuses an
        // id already placed.
        var next = _pairId ?? Views.PageLinkFields.SuggestLinkId(document.Project, "L");

        // Both connectors of a pair are created pointing right; the panel changes the direction.
        var cmd = new AddPageLinkArrowCommand(document.CurrentPage.Id, at,
            Core.Documents.LinkDirection.Right, next);
        document.Stack.Execute(cmd);
        document.SetSelection(new[] { cmd.ElementId });

        // The first connector's id is offered to the next one so the pair
        // shares it; placing the partner starts a fresh link.
        _pairId = continuingPair ? null : next;
        ctx.SetStatus(continuingPair
            ? $"{next} paired — the wiring on both sheets is one net. Next click starts a new link."
            : $"Placed {next} — now place its partner on the destination sheet (same id, "
              + $"offered automatically). The panel edits the id and direction.");
        ctx.InvalidateOverlay();
    }

    public void OnMouseMove(IToolContext ctx, Point2D atMm)
    {
        // The ghost appears only after the first move, so it never sits at the origin.
        _cursor = atMm.SnappedTo(ctx.Document.Project.Settings.BaseGridMm);
        _visible = true;
        ctx.InvalidateOverlay();
    }

    public void OnMouseUp(IToolContext ctx, Point2D atMm)
    {
    }

    public void Cancel(IToolContext ctx)
    {
        _visible = false;
        // Esc drops a held id, so an unpaired first connector stays with no partner offered.
        _pairId = null;
        ctx.InvalidateOverlay();
    }

    public void DrawOverlay(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (!_visible) return;

        // The same shared geometry the committed mark draws use, so the ghost
        // and the placed connector cannot drift apart.
        renderer.DrawPolyline(
            PageLinkArrowRenderer.OutlineAt(_cursor, Core.Documents.LinkDirection.Right),
            new StrokeSpec("#2F5E8D", PageLinkArrowRenderer.WeightMm, Core.Symbols.LineStyle.Solid));
    }
}
