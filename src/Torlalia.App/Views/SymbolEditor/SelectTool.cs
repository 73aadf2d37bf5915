using System.Windows.Input;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Pick, select and move the symbol's geometry, drag a selected pin's label to
/// nudge where it prints, or Delete the selection. Selection and the drag's
/// running preview live on the host (<see cref="ISymbolEditorContext"/>); this
/// tool just remembers where the current mouse-down landed and what object was
/// under it.
/// </summary>
public sealed class SelectTool : ISymbolEditorTool
{
    /// <summary>Single-click pick tolerance, in screen pixels, converted to millimetres per use.</summary>
    private const double PickTolerancePx = 6d;

    /// <summary>Hit tolerance for a pin's value label, in screen pixels — much tighter than <see cref="PickTolerancePx"/>, since the label sits right next to the pin stub the selection already covers.</summary>
    private const double LabelTolerancePx = 2d;

    /// <summary>A press-and-release shorter than this counts as a click rather than a drag, so it never dirties the draft.</summary>
    private const double DragThresholdPx = 4d;

    /// <summary>True while a mouse button is physically down on the canvas.</summary>
    private bool _down;

    /// <summary>True once that press has actually moved at least <see cref="DragThresholdPx"/>, converted at the current zoom, from where it started.</summary>
    private bool _dragging;

    /// <summary>Where the current press landed, kept so later moves can be measured against that same original point rather than against the immediately previous sample.</summary>
    private Point2D _downAt;

    /// <summary>The untouched draft as it stood when the current drag began, re-passed (never accumulated) to <see cref="DraftGeometry.Move"/> on every move event so successive previews can't drift apart from each other.</summary>
    private SymbolDraft? _baseline;

    /// <summary>The object grabbed by the current press, or null when it landed on nothing.</summary>
    private DraftItem? _item;

    /// <summary>Non-null for the duration of a pin-label drag: the pin whose label offset is being nudged instead of the pin itself moving. Committed on release as one edit, same as a body move.</summary>
    private int? _labelPin;

    /// <inheritdoc />
    public string Name => "Select";

    /// <inheritdoc />
    public string StatusHint
        => "Click a stroke, pin or anchor to select it; drag to move it; Del deletes. Drag a selected pin's label to nudge where it prints.";

    /// <inheritdoc />
    /// <remarks>
    /// Remembers where the press landed and which object sits there without
    /// committing anything — a bare click stays a click and never dirties the
    /// draft. A press landing on an already-<em>selected</em> pin's value label
    /// (see <see cref="SelectedPinLabelAt"/>) grabs that label instead of the
    /// pin body, so dragging a label never reselects anything away or moves the
    /// pin it belongs to.
    /// </remarks>
    public void OnMouseDown(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        _down = true;
        _dragging = false;
        _downAt = atMm;
        // The draft is captured at the press so every move is computed from this one snapshot.
        _baseline = ctx.Draft;
        // Clearing this first means a press that misses any label never inherits the previous
        // drag's label target.
        _labelPin = null;

        // The label test runs before the general pick, because a pick here would change the
        // selection and move the pin's body.
        if (SelectedPinLabelAt(ctx, atMm) is { } pinIndex)
        {
            _labelPin = pinIndex;
            // _item is set too, so the fallback path in OnMouseUp still has a pin to describe.
            _item = new DraftItem(DraftItemKind.Pin, pinIndex);
            ctx.SetStatus("Drag pin " + ctx.Draft.Pins[pinIndex].Id + "'s label where you want it. Esc abandons the drag.");
            ctx.Invalidate();
            return;
        }

        DraftItem? hit = DraftGeometry.Pick(ctx.Draft, atMm, ctx.PixelsToMm(PickTolerancePx));
        _item = hit;
        // The selection changes on the press itself, even one that hits nothing. Pick returns null
        // there, which clears the selection.
        ctx.Select(hit);
        ctx.SetStatus(hit is { } picked ? "Selected " + DraftGeometry.Describe(ctx.Draft, picked) + "." : StatusHint);
        ctx.Invalidate();
    }

    /// <inheritdoc />
    /// <remarks>
    /// Ignores movement entirely while no press is down, and keeps treating a
    /// press as a click until its total movement from
    /// <see cref="_downAt"/> crosses <see cref="DragThresholdPx"/> at the
    /// current zoom; once crossed, the press stays a drag until release.
    /// A drag that grabbed nothing previews the unchanged baseline.
    /// </remarks>
    public void OnMouseMove(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        SymbolDraft? baseline = _baseline;
        if (!_down || baseline is null)
        {
            return;
        }

        // The threshold applies only until the first crossing. After that, moving back near the
        // start keeps the drag going, so the preview can return to zero offset.
        if (!_dragging && atMm.DistanceTo(_downAt) < ctx.PixelsToMm(DragThresholdPx))
        {
            return;
        }

        _dragging = true;
        // Offsets are always taken from the press point and applied to the baseline, never to the
        // last preview. Moving 3 mm and then 2 mm more therefore previews 5 mm from the original,
        // not two stacked moves.
        ctx.Preview(_labelPin is { } labelNudge
            ? DraftGeometry.NudgePinLabel(baseline, labelNudge, atMm - _downAt)
            : _item is { } grabbed
                ? DraftGeometry.Move(baseline, grabbed, atMm - _downAt)
                : baseline);
        ctx.Invalidate();
    }

    /// <inheritdoc />
    /// <remarks>Commits only a real drag — a bare click already selected on press in <see cref="OnMouseDown"/> and needs nothing more.</remarks>
    public void OnMouseUp(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        if (_down && _dragging)
        {
            // The index is checked again here because the pin list can shrink between press and
            // release.
            if (_labelPin is { } labelNudge && labelNudge < ctx.Draft.Pins.Count)
            {
                // The draft being committed is the current previewed draft, so the drag is
                // recorded as a single edit on release.
                ctx.Commit(ctx.Draft, "Nudge pin " + ctx.Draft.Pins[labelNudge].Id + " label");
            }
            else if (_item is { } grabbed)
            {
                ctx.Commit(ctx.Draft, "Move " + DraftGeometry.Describe(ctx.Draft, grabbed));
            }
        }

        // The state is reset whether or not anything was committed, so a click, a drag or a miss
        // all leave the tool idle.
        _down = false;
        _dragging = false;
        _baseline = null;
        _labelPin = null;
        ctx.Invalidate();
    }

    /// <summary>
    /// The selected pin's index when <paramref name="atMm"/> lands on its
    /// current label (see <see cref="DraftGeometry.HitsPinLabel"/>), else null.
    /// Checked before the general pick so a press inside a displaced label grabs
    /// <em>the selected pin's</em> label rather than whatever else nearby —
    /// including that same pin's own body, since the displaced label can sit
    /// well away from the stub. Nothing counts unless a pin is already the
    /// selection.
    /// </summary>
    private static int? SelectedPinLabelAt(ISymbolEditorContext ctx, Point2D atMm)
    {
        // A stale selection index, out of range for the current pin list, is treated as no
        // selection rather than indexed.
        if (ctx.Selection is not { Kind: DraftItemKind.Pin } selected
            || selected.Index < 0 || selected.Index >= ctx.Draft.Pins.Count)
        {
            return null;
        }

        return DraftGeometry.HitsPinLabel(ctx.Draft.Pins[selected.Index], atMm, ctx.PixelsToMm(LabelTolerancePx))
            ? selected.Index
            : null;
    }

    /// <inheritdoc />
    /// <remarks>
    /// <see cref="Key.Delete"/> deletes the selection through
    /// <see cref="DraftGeometry.Delete"/> if there is one, then clears it.
    /// </remarks>
    public bool OnKey(ISymbolEditorContext ctx, Key key)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        if (key != Key.Delete || ctx.Selection is not { } selected)
        {
            return false;
        }

        // The description is read before the delete, while the item still exists in the draft.
        string description = DraftGeometry.Describe(ctx.Draft, selected);
        ctx.Commit(DraftGeometry.Delete(ctx.Draft, selected), "Delete " + description);
        // The selection is cleared because its index would point at a different item, or none,
        // once the item is removed.
        ctx.Select(null);
        ctx.SetStatus("Deleted " + description + ".");
        ctx.Invalidate();
        return true;
    }

    /// <inheritdoc />
    /// <remarks>Forgets the pressed state and, if the press had become a drag, abandons its preview.</remarks>
    public void Cancel(ISymbolEditorContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // Only a real drag has pushed a preview, so a plain press being cancelled calls no
        // Abandon.
        if (_dragging)
        {
            ctx.Abandon();
        }

        _down = false;
        _dragging = false;
        _baseline = null;
        _labelPin = null;
        ctx.Invalidate();
    }
}
