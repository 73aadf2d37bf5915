using System.Globalization;
using System.Windows.Input;
using Torlalia.App.Canvas;
using Torlalia.App.Documents;
using Torlalia.App.Editing;
using Torlalia.App.Editing.Movers;
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine;
using Torlalia.Engine.Bounds;
using Torlalia.Engine.HitTesting;
using Torlalia.Engine.Snapping;
using Torlalia.Engine.Wiring;
using Torlalia.Rendering;

namespace Torlalia.App.Tools;

/// <summary>
/// What the Pointer tool does next, and why. Drags and clicks share one pair of notifications — only the
/// release decides which, because only the release knows whether the cursor travelled.
/// </summary>
/// <remarks>
/// <para>
/// Grips are picked before anything else. A grip only shows for a lone element that is already selected.
/// </para>
/// <para>
/// <b>Move holds the pick, not the grab.</b> The element under the drag decides nothing about what moves:
/// it moves with its whole selection, and the wires attached to it are re-routed with them.
/// </para>
/// </remarks>
public sealed partial class PointerTool : ITool
{
    /// <summary>
    /// None means no drag is active. It is also what a press becomes when it hits something that
    /// cannot be moved.
    /// </summary>
    private enum Gesture
    {
        None,
        Marquee,
        Move,
        WireEnd,
        Label,
        WireNumber,
        LocationName,
    }

    /// <summary>
    /// Pixel constants below are converted to millimetres at the current zoom each time they are
    /// used.
    /// </summary>
    private const double DragThresholdPx = 4;
    private const double PickTolerancePx = 6;
    private const double GripTolerancePx = 5;
    // Smaller than the pick tolerance.
    private const double LabelTolerancePx = 2;
    private const string MoveLabelLabel = "Move label";
    private const string ResetLabelLabel = "Reset label position";
    private const string MoveWireNumberLabel = "Move wire number";
    private const string MoveLocationNameLabel = "Move location name";
    private const double SnapTolerancePx = 8;

    private const string EncloseColour = "#2F5E8D";
    private const string CrossingColour = "#2F8F3B";

    private readonly ElementBoundsRegistry _bounds = ElementBoundsRegistry.CreateDefault();
    private readonly ElementMoverRegistry _movers = ElementMoverRegistry.CreateDefault();

    private Gesture _gesture = Gesture.None;
    private bool _mouseDown;
    private bool _dragging;
    private bool _extendSelection;
    private Point2D _downAt;
    private Point2D _cursor;
    private ElementId? _dragAnchor;
    private Point2D _dragOffset;
    private Point2D _delta;
    private ElementId? _wireEnd;
    private bool _wireEndAtStart;
    private SnapCandidate? _wireEndDrop;
    private ElementId? _labelInstance;
    private string? _labelKey;
    private Point2D _labelDelta;
    private ElementId? _wireNumber;
    private Point2D _wireNumberDelta;
    private ElementId? _locationName;
    private Point2D _locationNameDelta;

    /// <summary>The tool's mode label — i.e. "Pointer".</summary>
    public string Name => "Pointer";

    /// <summary>The status-line hint when the tool is idle — i.e. how Pointer gestures work.</summary>
    public string StatusHint => "Click to select, drag to move; drag empty space to marquee (right = enclose, left = crossing). Shift extends; Ctrl+C copies, Ctrl+V pastes.";

    /// <inheritdoc />
    public void OnMouseDown(IToolContext ctx, Point2D atMm, bool shift)
    {
        // Every press starts from a clean state, so a value from an earlier gesture never reaches
        // this one.
        _mouseDown = true;
        _dragging = false;
        _downAt = atMm;
        _cursor = atMm;
        _extendSelection = shift;
        _dragAnchor = null;
        _delta = default;
        _wireEnd = null;
        _wireEndDrop = null;
        _labelInstance = null;
        _labelKey = null;
        _labelDelta = default;
        _wireNumber = null;
        _wireNumberDelta = default;
        _locationName = null;
        _locationNameDelta = default;

        // The order of these picks is the priority: wire-end grip, then label, then wire number,
        // then location name, and only then the hit test. Shift skips every grip, so Shift+press
        // on a grip falls through to toggling the element under it.
        if (!shift && GripAt(ctx, atMm) is { } grip)
        {
            // The gesture decides which end moves once the cursor has travelled; all that is known here is
            // which element and which end was grabbed.
            _gesture = Gesture.WireEnd;
            _wireEnd = grip.Item1;
            _wireEndAtStart = grip.Item2;
            ctx.SetStatus("Drag the wire end onto a pin, a junction or a connector; drop on empty grid to detach.");
            ctx.InvalidateOverlay();
            return;
        }

        if (!shift && LabelGripAt(ctx, atMm) is { } label)
        {
            _gesture = Gesture.Label;
            _labelInstance = label.InstanceId;
            _labelKey = label.Key;
            ctx.SetStatus($"Drag {label.Key} where you want it. Esc abandons; double-click resets it.");
            ctx.InvalidateOverlay();
            return;
        }

        if (!shift && WireNumberGripAt(ctx, atMm) is { } number)
        {
            _gesture = Gesture.WireNumber;
            _wireNumber = number.WireId;
            ctx.SetStatus("Drag the wire number where you want it. Esc abandons; double-click resets it.");
            ctx.InvalidateOverlay();
            return;
        }

        if (!shift && LocationNameGripAt(ctx, atMm) is { } name)
        {
            _gesture = Gesture.LocationName;
            _locationName = name.OutlineId;
            ctx.SetStatus("Drag the location name where you want it. Esc abandons; double-click resets it.");
            ctx.InvalidateOverlay();
            return;
        }

        // A press that hits nothing starts a marquee. Whether it selects anything, or only clears
        // the selection, is left to the release, which knows whether the cursor travelled.
        var hit = ctx.HitTest(atMm, ctx.PixelsToMm(PickTolerancePx));
        if (hit is not { } nearest)
        {
            _gesture = Gesture.Marquee;
            ctx.InvalidateOverlay();
            return;
        }

        // Stays None when the press hits an element that has no anchor or is not selected.
        // OnMouseMove then ignores the whole drag.
        _gesture = Gesture.None;
        // Selection is settled before the move check below. A Shift+press that toggles the element
        // off leaves it unselected, so it is not grabbed. A plain press on an already-selected
        // element keeps the whole selection.
        Select(ctx, nearest.ElementId, shift);

        // Only an element that is selected after the press is grabbed for a move.
        var element = ctx.Document.CurrentPage.FindElement(nearest.ElementId);
        if (element is not null
            && ctx.Document.Selection.Contains(element.Id)
            && MoveSelection.AnchorOf(element, _movers) is { } anchor)
        {
            _gesture = Gesture.Move;
            _dragAnchor = element.Id;
            // Offset from the press to the element's anchor. With the anchor at (10, 20) and the
            // press at (12, 21), the offset is (-2, -1). A cursor at (30, 40) then aims the anchor
            // at (28, 39) before the grid snap.
            _dragOffset = anchor - atMm;
        }

        ctx.SetStatus(SelectionStatus(ctx));
        ctx.InvalidateOverlay();
    }

    /// <inheritdoc />
    public void OnMouseMove(IToolContext ctx, Point2D atMm)
    {
        if (!_mouseDown || _gesture == Gesture.None)
        {
            return;
        }

        _cursor = atMm;

        // One press-and-release is a click, however many pixels it wandered.
        if (!_dragging && atMm.DistanceTo(_downAt) < ctx.PixelsToMm(DragThresholdPx))
        {
            return;
        }

        _dragging = true;

        if (_gesture == Gesture.Marquee)
        {
            ctx.SetStatus(MarqueeStatus(ctx));
            ctx.InvalidateOverlay();
            return;
        }

        if (_gesture == Gesture.WireEnd)
        {
            if (_wireEnd is not { } wireEnd)
            {
                return;
            }

            _wireEndDrop = ctx.Snap(atMm, ctx.PixelsToMm(SnapTolerancePx), wireEnd);
            ctx.SetStatus(WireEndStatus(ctx));
            ctx.InvalidateOverlay();
            return;
        }

        if (_gesture == Gesture.Label)
        {
            // Snap the offset, not the cursor: a label held between two grid points will not sit on one.
            _labelDelta = LabelDrag.Snap(atMm - _downAt);
            ctx.SetStatus(LabelStatus(ctx));
            ctx.InvalidateOverlay();
            return;
        }

        if (_gesture == Gesture.WireNumber)
        {
            _wireNumberDelta = LabelDrag.Snap(atMm - _downAt);
            ctx.SetStatus(WireNumberStatus(ctx));
            ctx.InvalidateOverlay();
            return;
        }

        if (_gesture == Gesture.LocationName)
        {
            _locationNameDelta = LabelDrag.Snap(atMm - _downAt);
            ctx.SetStatus(LocationNameStatus(ctx));
            ctx.InvalidateOverlay();
            return;
        }

        if (_dragAnchor is not { } anchorId
            || ctx.Document.CurrentPage.FindElement(anchorId) is not { } element
            || MoveSelection.AnchorOf(element, _movers) is not { } anchor)
        {
            return;
        }

        // The element keeps the point it was grabbed at under the cursor.
        var target = (atMm + _dragOffset).SnappedTo(ctx.Document.Project.Settings.BaseGridMm);
        // The delta is measured from the anchor's current position, not from the press point, so
        // it is exactly what the grid-snapped target needs. The ghosts are drawn offset by it.
        _delta = target - anchor;
        ctx.SetStatus(MoveStatus(ctx, target));
        ctx.InvalidateOverlay();
    }

    /// <summary>
    /// The release settles the gesture the press began: a travelled drag commits what its preview showed, a
    /// marquee selects, and a grip that never travelled changes nothing.
    /// </summary>
    public void OnMouseUp(IToolContext ctx, Point2D atMm)
    {
        // A release whose press went to another tool, or was cancelled, finishes nothing.
        if (!_mouseDown)
        {
            return;
        }

        var gesture = _gesture;
        var dragged = _dragging;
        _mouseDown = false;
        _dragging = false;
        _gesture = Gesture.None;

        switch (gesture)
        {
            case Gesture.Marquee:
                ApplyMarquee(ctx, atMm, dragged, _extendSelection);
                break;
            case Gesture.Move when dragged:
                CommitMove(ctx, _delta);
                break;
            case Gesture.WireEnd when dragged:
                if (_wireEnd is { } wireId && _wireEndDrop is { } drop)
                {
                    CommitWireEnd(ctx, wireId, _wireEndAtStart, drop);
                }
                break;
            case Gesture.Label when dragged:
                if (_labelInstance is { } instanceId && _labelKey is { } key)
                {
                    CommitLabel(ctx, instanceId, key, _labelDelta);
                }
                break;
            case Gesture.WireNumber when dragged:
                if (_wireNumber is { } numberWireId)
                {
                    CommitWireNumber(ctx, numberWireId, _wireNumberDelta);
                }
                break;
            case Gesture.LocationName when dragged:
                if (_locationName is { } outlineId)
                {
                    CommitLocationName(ctx, outlineId, _locationNameDelta);
                }
                break;
            // A grip that never travelled keeps the selection, so a double-click's second click still finds it.
            case Gesture.WireEnd or Gesture.Label or Gesture.WireNumber or Gesture.LocationName:
                ctx.SetStatus(SelectionStatus(ctx));
                break;
        }

        ctx.InvalidateOverlay();
    }

    /// <summary>
    /// Starts a wire drawn from where the double-click landed, if anything can start one there. Returns
    /// whether a wire was started.
    /// </summary>
    public Func<Point2D, bool>? StartWireAt { get; set; }

    /// <inheritdoc />
    public void OnDoubleClick(IToolContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);

        var hit = ctx.HitTest(atMm, ctx.PixelsToMm(PickTolerancePx));

        // Starting a wire from a pin, junction or connector wins over every reset below. A
        // double-click on a wire body is tried last, after the grips have had their turn.
        if (StartWireAt is not null
            && hit is { Kind: HitKind.Pin or HitKind.Junction or HitKind.PageLinkArrow }
            && StartWireAt(atMm))
        {
            return;
        }

        if (LocationNameGripAt(ctx, atMm) is { OutlineId: var outlineId })
        {
            // Resetting forgets the drop instead of recording a fresh offset of (0, 0).
            if (ctx.Document.CurrentPage.FindElement(outlineId) is LocationOutline { NameOffset: { } offset })
            {
                // A null offset forgets the drop. Recording (0, 0) would count as a drop of its
                // own.
                ctx.Document.Stack.Execute(new SetLocationNameOffsetCommand(outlineId, null, "Reset location name position"));
                ctx.SetStatus("Location name back at the boundary's corner.");
                ctx.InvalidateOverlay();
            }
            else
            {
                ctx.SetStatus("The location name is already at the boundary's corner.");
            }
            return;
        }

        if (WireNumberGripAt(ctx, atMm) is { WireId: var wireId })
        {
            // Forgetting the drop is what puts the number back where the rule puts it.
            if (ctx.Document.CurrentPage.FindElement(wireId) is Wire { WireNumberOffset: { } offset })
            {
                // Only issued when an offset exists, so a double-click on an unmoved number adds
                // no undo step.
                ctx.Document.Stack.Execute(new SetWireNumberOffsetCommand(wireId, null, "Reset wire number position"));
                ctx.SetStatus("Wire number back where the rule puts it.");
                ctx.InvalidateOverlay();
            }
            else
            {
                ctx.SetStatus("The wire number is already where the rule puts it.");
            }
            return;
        }

        if (LabelGripAt(ctx, atMm) is { InstanceId: var id, Key: var key })
        {
            if (ctx.Document.CurrentPage.FindElement(id) is not SymbolInstance instance)
            {
                return;
            }

            // A label has two homes: the symbol's own, or wherever the architect dragged it to. Resetting
            // forgets the drag instead of recording a fresh offset of (0, 0).
            if (!instance.AttributeOffsets.ContainsKey(key))
            {
                ctx.SetStatus($"{key} is already where the symbol puts it.");
                return;
            }

            // A null offset removes the key from the instance's offsets. The label then follows
            // the symbol's own placement again.
            ctx.Document.Stack.Execute(new SetAttributeOffsetCommand(id, key, null, ResetLabelLabel));
            ctx.SetStatus($"{key} back where the symbol puts it.");
            ctx.InvalidateOverlay();
            return;
        }

        if (hit is { Kind: HitKind.Wire } && StartWireAt is not null)
        {
            StartWireAt(atMm);
        }
    }

    /// <inheritdoc />
    public bool OnKey(IToolContext ctx, Key key)
    {
        // Reads the keyboard's modifier state at the time of the key, not a flag passed in by the
        // caller.
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            switch (key)
            {
                case Key.C:
                    ctx.SetStatus(EditingActions.Copy(ctx.Document));
                    return true;
                case Key.V:
                    ctx.SetStatus(EditingActions.Paste(ctx.Document, null));
                    ctx.InvalidateOverlay();
                    return true;
            }
        }

        // Any other key is left unhandled (false), so the caller may act on it.
        if (key is not (Key.M or Key.R))
        {
            return false;
        }

        // One element at a time, so a selected wire is never reflowed by a turn meant for the symbol
        // beside it, and a group is left alone rather than turned piecemeal.
        if (ctx.Document.Selection.Count != 1
            || ctx.Document.CurrentPage.FindElement(ctx.Document.Selection.First()) is not SymbolInstance instance)
        {
            return false;
        }

        // R turns the symbol one step per press, and M mirrors it. The new placement is only
        // computed here and is applied by the command below.
        var placement = key == Key.R ? instance.Placement.Rotated(1) : instance.Placement.Mirrored();
        var document = ctx.Document;
        // The routes are worked out from the instance as it stands, before its placement changes.
        // That is why this comes ahead of the transaction.
        var reflowed = WireReflow.ForMovedInstance(new PageContext(document.Project, document.CurrentPage), instance, placement);
        var label = key == Key.R ? "Rotate" : "Mirror";

        // The placement, every re-routed wire and the end bindings form one undo step, named after
        // the key. Binding comes last so it sees the symbol in its new placement.
        using (document.Stack.BeginTransaction(label))
        {
            document.Stack.Execute(new SetPlacementCommand(instance.Id, placement, label));
            foreach (var (wireId, vertices) in reflowed)
            {
                document.Stack.Execute(new SetWireVerticesCommand(wireId, vertices, "Route wire"));
            }
            BindLooseEndsUnderSelection(document, label);
        }

        ctx.InvalidateOverlay();
        return true;
    }

    /// <inheritdoc />
    public void Cancel(IToolContext ctx)
    {
        // Resets everything a press set up, so a later move without a press is ignored.
        _mouseDown = false;
        _dragging = false;
        _gesture = Gesture.None;
        _dragAnchor = null;
        _delta = default;
        _wireEnd = null;
        _wireEndDrop = null;
        _labelInstance = null;
        _labelKey = null;
        _labelDelta = default;
        _wireNumber = null;
        _wireNumberDelta = default;
        _locationName = null;
        _locationNameDelta = default;
        ctx.InvalidateOverlay();
    }

    /// <inheritdoc />
    public void DrawOverlay(IToolContext ctx, ISchematicRenderer renderer)
    {
        // Grips show only while no drag is in progress. During a drag, only the preview for the
        // gesture in hand is drawn.
        if (!_dragging)
        {
            DrawWireEndGrips(ctx, renderer);
            DrawLabelGrips(ctx, renderer);
            DrawWireNumberGrip(ctx, renderer);
            DrawLocationNameGrip(ctx, renderer);
            return;
        }

        switch (_gesture)
        {
            case Gesture.Marquee:
                DrawMarquee(ctx, renderer);
                break;
            case Gesture.WireEnd:
                DrawWireEndPreview(ctx, renderer);
                break;
            case Gesture.Move:
                DrawMoveGhosts(ctx, renderer);
                break;
            case Gesture.Label:
                DrawLabelPreview(ctx, renderer);
                break;
            case Gesture.WireNumber:
                DrawWireNumberPreview(ctx, renderer);
                break;
            case Gesture.LocationName:
                DrawLocationNamePreview(ctx, renderer);
                break;
        }
    }

    private void DrawMarquee(IToolContext ctx, ISchematicRenderer renderer)
    {
        var enclose = new StrokeSpec(EncloseColour, ctx.PixelsToMm(1.2), LineStyle.Solid);
        var crossing = new StrokeSpec(CrossingColour, ctx.PixelsToMm(1.2), LineStyle.Dashed);
        // The marquee's direction picks its mode: enclose is drawn solid, crossing dashed. The
        // same ModeFor decides the hits in ApplyMarquee, so the picture matches the result.
        renderer.DrawRect(
            MarqueeSelection.RectFor(_downAt, _cursor),
            stroke: MarqueeSelection.ModeFor(_downAt, _cursor) == MarqueeMode.Enclose ? enclose : crossing);
    }

    private void DrawMoveGhosts(IToolContext ctx, ISchematicRenderer renderer)
    {
        var ghost = new StrokeSpec(EncloseColour, ctx.PixelsToMm(1.5), LineStyle.Dashed);
        var context = new PageContext(ctx.Document.Project, ctx.Document.CurrentPage);
        var inflation = ctx.PixelsToMm(3);
        foreach (var id in ctx.Document.Selection)
        {
            // Elements the movers do not move get no ghost, matching what CommitMove will plan.
            if (ctx.Document.CurrentPage.FindElement(id) is not { } element || !MoveSelection.Moves(element, _movers))
            {
                continue;
            }

            // Inflated by 3 px so the ghost is not hidden under the element's own strokes. It is
            // shifted by the live delta only.
            var bounds = _bounds.Of(element, context).Inflate(inflation);
            renderer.DrawRect(bounds with { X = bounds.X + _delta.X, Y = bounds.Y + _delta.Y }, ghost);
        }
    }

    /// <summary>
    /// Marks the selected wire's two ends, so the architect can see what is about to move. Hollow rather than
    /// filled: this is a handle on the end, not a highlight of it.
    /// </summary>
    private static void DrawWireEndGrips(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (SelectedWire(ctx) is not { Vertices.Count: >= 2 } wire)
        {
            return;
        }

        var half = ctx.PixelsToMm(3);
        var stroke = new StrokeSpec(EncloseColour, ctx.PixelsToMm(1.2), LineStyle.Solid);
        // A wire's ends are its first and last vertices, and these are what GripAt tests.
        var ends = new[] { wire.Vertices[0], wire.Vertices[^1] };
        foreach (var end in ends)
        {
            // A square 6 px across at any zoom, centred on the end.
            renderer.DrawRect(new Rect2D(end.X - half, end.Y - half, 2 * half, 2 * half), stroke);
        }
    }

    /// <summary>Shows the route the wire would take and where its end would land, so the snap is something the architect sees rather than feels.</summary>
    private void DrawWireEndPreview(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (_wireEnd is not { } id
            || ctx.Document.CurrentPage.FindElement(id) is not Wire wire
            || _wireEndDrop is not { } drop)
        {
            return;
        }

        var plan = WireEndDrag.For(wire, _wireEndAtStart, drop);
        var stroke = new StrokeSpec(EncloseColour, ctx.PixelsToMm(1.2), LineStyle.Dashed);
        renderer.DrawPolyline(plan.Vertices, stroke);
        var end = plan.EndAt(_wireEndAtStart);
        var half = ctx.PixelsToMm(3);
        renderer.DrawRect(new Rect2D(end.X - half, end.Y - half, 2 * half, 2 * half), stroke);
    }

    /// <summary>
    /// Marks the selected symbol's drawn labels, so there is something to pick up. A broken border rather than
    /// a filled one: this is a handle on the label, not a highlight of it.
    /// </summary>
    private static void DrawLabelGrips(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (SelectedInstance(ctx) is not { } instance)
        {
            return;
        }

        var stroke = new StrokeSpec(EncloseColour, ctx.PixelsToMm(0.8), LineStyle.Dashed);
        foreach (var grip in LabelDrag.GripsOn(ctx.Document, instance))
        {
            renderer.DrawRect(grip.Box, stroke);
        }
    }

    /// <summary>Shows where the label would land, so the snap is something the architect sees rather than feels.</summary>
    private void DrawLabelPreview(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (LabelBeingDragged(ctx) is not { } grip)
        {
            return;
        }

        var stroke = new StrokeSpec(EncloseColour, ctx.PixelsToMm(1.2), LineStyle.Dashed);
        renderer.DrawRect(LabelDrag.PreviewBox(ctx.Document, grip, _labelDelta), stroke);
    }

    /// <summary>
    /// Marks the selected wire's number, so there is something to pick up. A broken border rather than a
    /// filled one: this is a handle on the label, not a highlight of it.
    /// </summary>
    private static void DrawWireNumberGrip(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (SelectedWire(ctx) is not { } wire || WireNumberDrag.On(wire) is not { } grip)
        {
            return;
        }

        var stroke = new StrokeSpec(EncloseColour, ctx.PixelsToMm(0.8), LineStyle.Dashed);
        renderer.DrawRect(grip.Box, stroke);
    }

    /// <summary>Shows where the number would land, so the snap is something the architect sees rather than feels.</summary>
    private void DrawWireNumberPreview(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (NumberBeingDragged(ctx) is not { } grip)
        {
            return;
        }

        var stroke = new StrokeSpec(EncloseColour, ctx.PixelsToMm(1.2), LineStyle.Dashed);
        var box = grip.Box;
        renderer.DrawRect(box with { X = box.X + _wireNumberDelta.X, Y = box.Y + _wireNumberDelta.Y }, stroke);
    }

    /// <summary>
    /// <paramref name="dragged"/> is whether the cursor actually travelled: a press-and-release without a
    /// move is a click and gets click semantics, however many pixels it wandered over.
    /// </summary>
    private void ApplyMarquee(IToolContext ctx, Point2D upAt, bool dragged, bool extend)
    {
        // A click on empty space clears the selection. With Shift it leaves the selection as it
        // was.
        if (!dragged)
        {
            if (!extend)
            {
                ctx.Document.ClearSelection();
            }
            ctx.SetStatus(SelectionStatus(ctx));
            return;
        }

        var context = new PageContext(ctx.Document.Project, ctx.Document.CurrentPage);
        var mode = MarqueeSelection.ModeFor(_downAt, upAt);
        var hit = MarqueeSelection.Hits(context, _bounds, MarqueeSelection.RectFor(_downAt, upAt), mode);
        if (extend)
        {
            // Shift adds the marquee's hits to the selection and never removes anything.
            var union = new HashSet<ElementId>(ctx.Document.Selection);
            union.UnionWith(hit);
            ctx.Document.SetSelection(union);
        }
        else
        {
            ctx.Document.SetSelection(hit);
        }
        ctx.SetStatus(SelectionStatus(ctx));
    }

    /// <summary>
    /// <see cref="MoveSelection"/> plans the moves of every selected element and the wire routes they drag
    /// along, and they land in one transaction: the whole drag is one undo step.
    /// </summary>
    private void CommitMove(IToolContext ctx, Point2D delta)
    {
        // A move that snapped back to its start records no undo step.
        if (delta == default)
        {
            return;
        }

        var document = ctx.Document;
        // The plan may leave out selected elements that cannot move. An empty plan records
        // nothing.
        var plan = MoveSelection.For(new PageContext(document.Project, document.CurrentPage), document.Selection, delta, _movers);
        if (plan.IsEmpty)
        {
            return;
        }

        var label = MoveLabel(plan);
        using (document.Stack.BeginTransaction(label))
        {
            foreach (var move in plan.Moves)
            {
                // Element moves run before the routes, and both run before the end bindings, all
                // inside one transaction.
                document.Stack.Execute(move.ToCommand(label));
            }
            foreach (var route in plan.Routes)
            {
                document.Stack.Execute(new SetWireVerticesCommand(route.Id, route.Vertices, "Route wire"));
            }
            BindLooseEndsUnderSelection(document, label);
        }
        ctx.SetStatus(SelectionStatus(ctx));
    }

    /// <summary>
    /// Binds the loose wire ends that now lie on a pin of a selected symbol. Last of all, after the symbols
    /// have moved.
    /// </summary>
    private static void BindLooseEndsUnderSelection(AppDocument document, string label)
    {
        // Only selected symbol instances are checked. Loose ends that land on pins of unselected
        // symbols stay loose.
        foreach (var id in document.Selection)
        {
            if (document.CurrentPage.FindElement(id) is not SymbolInstance instance)
            {
                continue;
            }
            foreach (var binding in LooseEndBindings.ForInstance(document.Project, document.CurrentPage, instance))
            {
                document.Stack.Execute(new SetWireEndCommand(binding.WireId, binding.AtStart, binding.Reference, binding.At, label));
            }
        }
    }

    /// <summary>
    /// What the drop lands on decides what rebinds.
    /// </summary>
    private static void CommitWireEnd(IToolContext ctx, ElementId wireId, bool atStart, SnapCandidate drop)
    {
        var document = ctx.Document;
        if (document.CurrentPage.FindElement(wireId) is not Wire wire)
        {
            return;
        }

        var plan = WireEndDrag.For(wire, atStart, drop);
        // KeepsRoute and Rebinds are independent. A drop can re-route without rebinding, rebind
        // without re-routing, or do both.
        var keepRoute = plan.KeepsRoute(wire);

        // Nothing changed — the end went back where it was, or off a pin it was never on — and an empty undo
        // step is noise.
        if (keepRoute && !plan.Rebinds)
        {
            return;
        }

        // Detach counts as a kind of rebind, so it is checked inside Rebinds. The undo label and
        // the status below follow the same three-way rule.
        var label = plan.Rebinds ? (plan.Detaches ? "Detach wire end" : "Reconnect wire") : "Re-route wire";
        using (document.Stack.BeginTransaction(label))
        {
            if (!keepRoute)
            {
                // The route is only written when it changed, so an end that merely rebinds in
                // place leaves its vertices as they were.
                document.Stack.Execute(new SetWireVerticesCommand(wireId, plan.Vertices, "Route wire"));
            }
            if (plan.Rebinds)
            {
                document.Stack.Execute(new SetWireEndCommand(wireId, atStart, plan.NewRef, plan.EndAt(atStart), label));
            }
        }
        ctx.SetStatus(plan.Rebinds ? (plan.Detaches ? "Wire end detached." : "Wire end reconnected.") : "Wire end moved.");
    }

    /// <summary>
    /// The offset is snapped, like the drag: a label held between two grid points will not sit on one.
    /// </summary>
    private static void CommitLabel(IToolContext ctx, ElementId instanceId, string key, Point2D snappedDelta)
    {
        // A zero delta means the drag snapped back home, so no undo step is recorded.
        if (snappedDelta == default)
        {
            return;
        }

        if (ctx.Document.CurrentPage.FindElement(instanceId) is not SymbolInstance instance)
        {
            return;
        }

        // The new offset builds on any earlier drop of this key, rather than replacing it with the
        // bare delta.
        var offset = LabelDrag.OffsetAfter(instance, key, snappedDelta);
        ctx.Document.Stack.Execute(new SetAttributeOffsetCommand(instanceId, key, offset, MoveLabelLabel));
        ctx.SetStatus(LabelMovedStatus(key, offset));
    }

    private string LabelStatus(IToolContext ctx)
    {
        if (_labelKey is not { } key)
        {
            return StatusHint;
        }
        var instance = _labelInstance is { } id ? ctx.Document.CurrentPage.FindElement(id) as SymbolInstance : null;
        // If the instance has gone, the status falls back to the raw snapped delta.
        return LabelMovedStatus(key, instance is null ? _labelDelta : LabelDrag.OffsetAfter(instance, key, _labelDelta));
    }

    /// <summary>
    /// A null offset means the label is at the symbol's own place.
    /// </summary>
    private static string LabelMovedStatus(string key, Point2D? offset) =>
        offset is { } at ? $"{key} moved {Mm(at.X)}, {Mm(at.Y)} mm — double-click resets" : $"{key} back where the symbol puts it.";

    /// <summary>The offset is snapped, like every other drag: a number held between two grid points will not sit on one.</summary>
    private static void CommitWireNumber(IToolContext ctx, ElementId wireId, Point2D snappedDelta)
    {
        if (snappedDelta == default)
        {
            return;
        }

        if (ctx.Document.CurrentPage.FindElement(wireId) is not Wire wire)
        {
            return;
        }

        // Like labels, the wire-number offset accumulates onto any earlier drop.
        var offset = WireNumberDrag.OffsetAfter(wire, snappedDelta);
        ctx.Document.Stack.Execute(new SetWireNumberOffsetCommand(wireId, offset, MoveWireNumberLabel));
        ctx.SetStatus(WireNumberMovedStatus(offset));
    }

    private string WireNumberStatus(IToolContext ctx)
    {
        var wire = _wireNumber is { } id ? ctx.Document.CurrentPage.FindElement(id) as Wire : null;
        return WireNumberMovedStatus(wire is null ? _wireNumberDelta : WireNumberDrag.OffsetAfter(wire, _wireNumberDelta));
    }

    private static string WireNumberMovedStatus(Point2D? offset) =>
        offset is { } at ? $"Wire number moved {Mm(at.X)}, {Mm(at.Y)} mm — double-click resets" : "Wire number back where the rule puts it.";

    /// <summary>
    /// Always one decimal, with a dot whatever the user's culture. 12.345 shows as "12.3".
    /// </summary>
    private static string Mm(double value) =>
        value.ToString("0.0", CultureInfo.InvariantCulture);

    /// <summary>
    /// One moved element takes that move's own label. Three take "Move 3 elements".
    /// </summary>
    private static string MoveLabel(MoveSelection.Plan plan) => plan.MovedCount switch
    {
        0 => "Move",
        1 => plan.Moves[0].Label,
        var n => $"Move {n} elements",
    };

    private static (ElementId, bool atStart)? GripAt(IToolContext ctx, Point2D atMm)
    {
        if (SelectedWire(ctx) is not { } wire)
        {
            return null;
        }

        // Index 0 is the start end. Any other index that is returned is treated as the far end.
        return WireEndDrag.EndIndexAt(wire, atMm, ctx.PixelsToMm(GripTolerancePx)) is { } index ? (wire.Id, index == 0) : null;
    }

    private static LabelGrip? LabelGripAt(IToolContext ctx, Point2D atMm)
    {
        if (SelectedInstance(ctx) is not { } instance)
        {
            return null;
        }
        // Labels use the tighter 2 px tolerance, so a press near a label still falls through to
        // the larger pick of the symbol itself.
        return LabelDrag.At(LabelDrag.GripsOn(ctx.Document, instance), atMm, ctx.PixelsToMm(LabelTolerancePx));
    }

    private static WireNumberGrip? WireNumberGripAt(IToolContext ctx, Point2D atMm)
    {
        if (SelectedWire(ctx) is not { } wire || WireNumberDrag.On(wire) is not { } grip)
        {
            return null;
        }
        // The box is grown by 2 px at the current zoom before the containment test.
        return grip.Box.Inflate(ctx.PixelsToMm(LabelTolerancePx)).Contains(atMm) ? grip : null;
    }

    /// <summary>
    /// The grip the drag in progress holds. The drag recorded <i>which</i> wire it was started on, not the
    /// cursor's position at that moment.
    /// </summary>
    private WireNumberGrip? NumberBeingDragged(IToolContext ctx) =>
        _wireNumber is { } id && ctx.Document.CurrentPage.FindElement(id) is Wire wire ? WireNumberDrag.On(wire) : null;

    /// <summary>
    /// Grips only ever belong to a lone selected element. With two or more selected, none of these
    /// helpers returns anything.
    /// </summary>
    private static Wire? SelectedWire(IToolContext ctx) =>
        ctx.Document.Selection.Count == 1 ? ctx.Document.CurrentPage.FindElement(ctx.Document.Selection.First()) as Wire : null;

    private static LocationOutline? SelectedOutline(IToolContext ctx) =>
        ctx.Document.Selection.Count == 1 ? ctx.Document.CurrentPage.FindElement(ctx.Document.Selection.First()) as LocationOutline : null;

    private static LocationNameGrip? LocationNameGripAt(IToolContext ctx, Point2D atMm)
    {
        if (SelectedOutline(ctx) is not { } outline || LocationNameDrag.On(outline) is not { } grip)
        {
            return null;
        }
        return grip.Box.Inflate(ctx.PixelsToMm(LabelTolerancePx)).Contains(atMm) ? grip : null;
    }

    /// <summary>The grip the drag in progress holds — recorded by identity, for the same reason the wire-number grip is.</summary>
    private LocationNameGrip? LocationNameBeingDragged(IToolContext ctx) =>
        _locationName is { } id && ctx.Document.CurrentPage.FindElement(id) is LocationOutline outline ? LocationNameDrag.On(outline) : null;

    private static void DrawLocationNameGrip(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (SelectedOutline(ctx) is not { } outline || LocationNameDrag.On(outline) is not { } grip)
        {
            return;
        }
        renderer.DrawRect(grip.Box, new StrokeSpec(EncloseColour, ctx.PixelsToMm(0.8), LineStyle.Dashed));
    }

    private void DrawLocationNamePreview(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (LocationNameBeingDragged(ctx) is not { } grip)
        {
            return;
        }
        var box = grip.Box;
        renderer.DrawRect(box with { X = box.X + _locationNameDelta.X, Y = box.Y + _locationNameDelta.Y },
            new StrokeSpec(EncloseColour, ctx.PixelsToMm(1.2), LineStyle.Dashed));
    }

    /// <summary>The offset is snapped, like the label drag: a name held between two grid points would sit on neither.</summary>
    private static void CommitLocationName(IToolContext ctx, ElementId outlineId, Point2D snappedDelta)
    {
        if (snappedDelta == default)
        {
            return;
        }
        if (ctx.Document.CurrentPage.FindElement(outlineId) is not LocationOutline outline)
        {
            return;
        }
        var offset = LocationNameDrag.OffsetAfter(outline, snappedDelta);
        ctx.Document.Stack.Execute(new SetLocationNameOffsetCommand(outlineId, offset, MoveLocationNameLabel));
        ctx.SetStatus(LocationNameMovedStatus(offset));
    }

    private string LocationNameStatus(IToolContext ctx)
    {
        var outline = _locationName is { } id ? ctx.Document.CurrentPage.FindElement(id) as LocationOutline : null;
        return LocationNameMovedStatus(outline is null ? _locationNameDelta : LocationNameDrag.OffsetAfter(outline, _locationNameDelta));
    }

    private static string LocationNameMovedStatus(Point2D? offset) =>
        offset is { } at ? $"Location name moved {Mm(at.X)}, {Mm(at.Y)} mm — double-click resets" : "Location name back at the boundary's corner.";

    /// <summary>The grip the drag in progress holds, found again on its symbol by the label's key.</summary>
    private LabelGrip? LabelBeingDragged(IToolContext ctx)
    {
        if (_labelInstance is not { } id || _labelKey is not { } key)
        {
            return null;
        }
        if (ctx.Document.CurrentPage.FindElement(id) is not SymbolInstance instance)
        {
            return null;
        }
        // Found again by key on every redraw, so the preview follows the instance if it changes
        // during the drag. If the key is gone, nothing is drawn.
        foreach (var grip in LabelDrag.GripsOn(ctx.Document, instance))
        {
            if (grip.Key == key)
            {
                return grip;
            }
        }
        return null;
    }

    private static SymbolInstance? SelectedInstance(IToolContext ctx) =>
        ctx.Document.Selection.Count == 1 ? ctx.Document.CurrentPage.FindElement(ctx.Document.Selection.First()) as SymbolInstance : null;

    private void ClickSelect(IToolContext ctx, Point2D atMm, bool shift)
    {
        if (ctx.HitTest(atMm, ctx.PixelsToMm(PickTolerancePx)) is { } hit)
        {
            Select(ctx, hit.ElementId, shift);
        }
        else if (!shift)
        {
            ctx.Document.ClearSelection();
        }
        ctx.SetStatus(SelectionStatus(ctx));
    }

    /// <summary>
    /// A press that grabs a selected element keeps the selection, so dragging one moves all of them.
    /// Holding Shift still toggles.
    /// </summary>
    private static void Select(IToolContext ctx, ElementId id, bool shift)
    {
        if (shift)
        {
            ctx.Document.ToggleSelection(id);
        }
        else if (!ctx.Document.Selection.Contains(id))
        {
            // An element that is already selected keeps the rest of the selection, so pressing on
            // it can move the whole group.
            ctx.Document.SetSelection(new[] { id });
        }
    }

    private string MarqueeStatus(IToolContext ctx)
    {
        var context = new PageContext(ctx.Document.Project, ctx.Document.CurrentPage);
        var mode = MarqueeSelection.ModeFor(_downAt, _cursor);
        var count = MarqueeSelection.Hits(context, _bounds, MarqueeSelection.RectFor(_downAt, _cursor), mode).Count;
        var verb = mode == MarqueeMode.Enclose ? "Enclose" : "Crossing";
        var adding = _extendSelection ? ", adding to the selection" : string.Empty;
        // "1 element", but "0 elements" and "2 elements".
        return $"{verb}: {count} element{(count == 1 ? string.Empty : "s")}{adding}";
    }

    private static string MoveStatus(IToolContext ctx, Point2D anchorTarget)
    {
        var count = ctx.Document.Selection.Count;
        // Zero or one selected element reads as a single move.
        return count <= 1 ? $"Move to {anchorTarget}" : $"Move {count} elements to {anchorTarget}";
    }

    private string WireEndStatus(IToolContext ctx)
    {
        if (_wireEnd is not { } id
            || ctx.Document.CurrentPage.FindElement(id) is not Wire wire
            || _wireEndDrop is not { } drop)
        {
            return StatusHint;
        }

        var plan = WireEndDrag.For(wire, _wireEndAtStart, drop);
        // Detach is checked before Rebinds, because a detach is also a rebind.
        return plan.Detaches ? $"Detach the wire end at {drop.Point}"
            : plan.Rebinds ? $"Connect the wire end to {Describe(drop)} at {drop.Point}"
            : $"Move the wire end to {drop.Point}";
    }

    private static string Describe(SnapCandidate drop) => drop.Kind switch
    {
        SnapKind.ConnectionPoint => $"pin {drop.PinId}",
        SnapKind.Junction => "the junction",
        SnapKind.PageLink => "the page connector",
        _ => "this point",
    };

    private string SelectionStatus(IToolContext ctx)
    {
        var count = ctx.Document.Selection.Count;
        return count switch
        {
            0 => StatusHint,
            1 => "1 element selected.",
            _ => $"{count} elements selected.",
        };
    }
}
