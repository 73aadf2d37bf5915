// Shared by every symbol-editor tool. Draws the grid, the artwork, the pins and
// anchors, and the current draft's selection; runs the active tool's mouse and
// key events; and lets a tool preview, commit or abandon a draft. Pan with the
// middle mouse button, or with Space held while dragging.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Torlalia.App.Rendering;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;
using Torlalia.Engine.Symbols;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// The drawing surface of the symbol editor, shared by every tool.
/// It draws the grid, the origin, the bounds, the graphic, the pins and anchors
/// and the selection outline into its <see cref="DrawingContext"/>, routes mouse
/// and key events to the active tool, and exposes itself back to the tools as an
/// <see cref="ISymbolEditorContext"/>: draft, history, snapping, previewing,
/// committing, abandoning, screen/mm coordinates, the selection and the status
/// line. Pan with the middle mouse button, or with Space held while dragging.
/// </summary>
public sealed class SymbolEditorSurface : FrameworkElement, ISymbolEditorContext
{
    /// <summary>DIPs in one millimetre at zoom 1.</summary>
    private const double MmToDip = 96.0 / 25.4;

    /// <summary>
    /// Keeps the view from zooming in so far that a millimetre is unusable, or so
    /// far out that a schematic-sized symbol is lost.
    /// </summary>
    private const double MinZoom = 0.5, MaxZoom = 60.0;

    /// <summary>DIPs kept clear around the extent when fitting the view.</summary>
    private const double FitMarginDip = 24.0;

    /// <summary>
    /// The view's half-width when there is nothing to fit yet — the 40 mm square
    /// around the origin.
    /// </summary>
    private const double EmptyViewHalfMm = 20.0;

    /// <summary>A grid level is drawn only while its lines are at least this many DIPs apart on screen.</summary>
    private const double MinGridPitchDip = 4.0;

    private static readonly Brush MinorGridBrush = Frozen(Color.FromRgb(0xEC, 0xEF, 0xF2));
    private static readonly Brush MajorGridBrush = Frozen(Color.FromRgb(0xD3, 0xDA, 0xE1));
    private static readonly Brush FieldBrush = Frozen(Colors.White);

    /// <summary>
    /// Frozen brushes are immutable and can be shared by every instance and render pass without
    /// change tracking.
    /// </summary>
    private static Brush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }

    private readonly SelectTool _selectTool = new();

    private ISymbolEditorTool _tool;
    private DraftItem? _selection;
    private double _zoom = 4; // DIPs per millimetre, over MmToDip
    private Vector _panDip;
    private bool _pendingFit = true;
    private Point _lastPanPoint;
    private bool _panning, _spaceDown;

    /// <summary>
    /// Creates a surface editing <paramref name="initial"/> with a fresh history,
    /// starting out on the Select tool.
    /// </summary>
    public SymbolEditorSurface(SymbolDraft initial)
    {
        ArgumentNullException.ThrowIfNull(initial);
        History = new DraftHistory(initial);
        History.Changed += OnDraftChanged;
        _tool = _selectTool;
        Focusable = true;
        ClipToBounds = true;
    }

    /// <summary>The attribute key of the anchor slot.</summary>
    public string AnchorKey { get; set; } = "Tag";

    /// <summary>Raised when the current draft changes (the status panel refreshes off it).</summary>
    public event Action DraftChanged;

    /// <inheritdoc/>
    public event Action<string> StatusChanged;

    /// <summary>Raised when the active tool changes.</summary>
    public event Action ToolChanged;

    /// <summary>Raised as the cursor moves, with its position in mm (the status panel shows it).</summary>
    public event Action<Point2D> CursorMoved;

    /// <summary>
    /// Raised when the view changes — by a zoom, a fit or a pan. The surface
    /// redraws itself; the host uses this only to refresh its zoom readout.
    /// </summary>
    public event Action ViewChanged;

    /// <summary>Raised when <see cref="Selection"/> changes.</summary>
    public event Action SelectionChanged;

    /// <inheritdoc/>
    public DraftHistory History { get; }

    /// <inheritdoc/>
    public SymbolDraft Draft => History.Current;

    /// <summary>The tool that currently receives the pointer and key events.</summary>
    public ISymbolEditorTool ActiveTool => _tool;

    /// <summary>The current zoom factor.</summary>
    public double Zoom => _zoom;

    #region Tools

    /// <summary>
    /// Switches the active tool: the outgoing tool's transient state is dropped
    /// (<see cref="ISymbolEditorTool.Cancel"/>), the incoming tool's hint becomes
    /// the status line.
    /// </summary>
    public void Activate(ISymbolEditorTool tool)
    {
        ArgumentNullException.ThrowIfNull(tool);
        // Reactivating the same tool is a no-op, so it does not cancel its own work in progress.
        if (ReferenceEquals(_tool, tool)) return;

        _tool.Cancel(this);
        _tool = tool;
        SetStatus(tool.StatusHint);
        ToolChanged?.Invoke();
        InvalidateVisual();
    }

    /// <summary>
    /// Returns to the <see cref="SelectTool"/> — what Esc does.
    /// </summary>
    public void ReturnToSelect() => Activate(_selectTool);

    #endregion

    #region Pointer and key, routed to the active tool

    /// <summary>Routes a mouse-button-down to the active tool (in mm).</summary>
    public void PointerDown(Point2D atMm) => _tool.OnMouseDown(this, atMm);

    /// <summary>
    /// Reports the cursor position (for the status panel) and routes a mouse-move
    /// to the active tool (in mm).
    /// </summary>
    public void PointerMove(Point2D atMm)
    {
        CursorMoved?.Invoke(atMm);
        _tool.OnMouseMove(this, atMm);
    }

    /// <summary>Routes a mouse-button-up to the active tool (in mm).</summary>
    public void PointerUp(Point2D atMm) => _tool.OnMouseUp(this, atMm);

    /// <summary>
    /// Handles a key: Esc cancels the active tool <b>and</b> returns to the Select
    /// tool; anything else goes to the tool (it reports whether it took the key).
    /// </summary>
    public bool KeyPressed(Key key)
    {
        if (key == Key.Escape)
        {
            // Cancel is called here and then again inside Activate on the way to Select. If Select
            // is already active, only this call clears the Select tool's own transient state,
            // because Activate returns early.
            _tool.Cancel(this);
            ReturnToSelect();
            return true;
        }
        return _tool.OnKey(this, key);
    }

    #endregion

    #region History plumbing

    /// <summary>Undoes the last edit, if there is one, and clears the selection.</summary>
    public void Undo()
    {
        if (!History.CanUndo) return;
        // The label is read before Undo, because afterwards UndoLabel refers to the previous
        // entry.
        var label = History.UndoLabel;
        History.Undo();
        // The selection is cleared because it refers to an item by index, and that index may not
        // exist or may point elsewhere in the restored draft.
        Select(null);
        SetStatus(label is null ? "Undone." : $"Undone: {label.ToLowerInvariant()}.");
    }

    /// <summary>Re-applies the last undone edit, if there is one, and clears the selection.</summary>
    public void Redo()
    {
        if (!History.CanRedo) return;
        // The label is read before Redo, for the same reason as in Undo.
        var label = History.RedoLabel;
        History.Redo();
        Select(null);
        SetStatus(label is null ? "Redone." : $"Redone: {label.ToLowerInvariant()}.");
    }

    #endregion

    #region The view between DIPs and the draft's coordinates (mm)

    /// <inheritdoc/>
    public double PixelsToMm(double pixels) => pixels / (MmToDip * _zoom);

    /// <summary>Snaps a position (in mm) to the 1.25 mm symbol-graphics grid.</summary>
    public Point2D SnapGraphic(Point2D atMm) => atMm.SnappedTo(SymbolDrafting.GraphicsGridMm);

    /// <summary>Snaps a position (in mm) to the 2.5 mm pin grid.</summary>
    public Point2D SnapPin(Point2D atMm) => atMm.SnappedTo(SymbolDrafting.BaseGridMm);

    #endregion

    #region ISymbolEditorContext

    /// <summary>Shows a tool's candidate (a drag in progress) through the shared <see cref="History"/>.</summary>
    public void Preview(SymbolDraft draft) => History.Preview(draft);

    /// <summary>Finishes and records the candidate as one undo entry.</summary>
    public void Commit(SymbolDraft draft, string? label) => History.Commit(draft, label);

    /// <summary>Throws the candidate away, leaving the document untouched.</summary>
    public void Abandon() => History.Abandon();

    /// <inheritdoc/>
    public DraftItem? Selection => _selection;

    /// <inheritdoc/>
    public void Select(DraftItem? item)
    {
        _selection = item;
        SelectionChanged?.Invoke();
        InvalidateVisual();
    }

    /// <summary>Shows a message on the host's status line. Never modal.</summary>
    public void SetStatus(string message) => StatusChanged?.Invoke(message);

    /// <inheritdoc/>
    public void Invalidate() => InvalidateVisual();

    private void OnDraftChanged()
    {
        DraftChanged?.Invoke();
        InvalidateVisual();
    }

    #endregion

    #region View transform

    /// <summary>Converts a point in the control's DIPs into the draft's coordinates (mm).</summary>
    private Point2D ScreenToMm(Point screen)
    {
        double x = (screen.X - _panDip.X) / (MmToDip * _zoom);
        double y = (screen.Y - _panDip.Y) / (MmToDip * _zoom);
        return new Point2D(x, y);
    }

    /// <summary>
    /// Fits the draft's extent, with the origin kept in view, into the control
    /// with a small margin.
    /// </summary>
    public void ZoomToFit()
    {
        // Before layout the control has no size, so the fit is deferred and picks up again in
        // OnRenderSizeChanged once a real size arrives.
        if (ActualWidth < 1 || ActualHeight < 1) { _pendingFit = true; return; }
        _pendingFit = false;

        var extent = DraftGeometry.ViewExtent(Draft)
            ?? new Rect2D(-EmptyViewHalfMm, -EmptyViewHalfMm, EmptyViewHalfMm * 2, EmptyViewHalfMm * 2);
        // Unioning with the zero rectangle at the origin keeps the origin cross in view even when
        // the artwork sits far from it. Inflating by one pin-grid step (2.5 mm) keeps edge pins
        // and anchors from touching the margin.
        extent = extent.Union(new Rect2D(0, 0, 0, 0)).Inflate(2.5);
        // A floor of 40 mm on each side stops a tiny symbol, or a single point, from being blown
        // up to MaxZoom.
        double w = Math.Max(extent.Width, EmptyViewHalfMm * 2);
        double h = Math.Max(extent.Height, EmptyViewHalfMm * 2);
        // The floor of 1 DIP keeps the zoom positive when the control is narrower than both
        // margins together.
        double zoomX = Math.Max(ActualWidth - 2 * FitMarginDip, 1) / (w * MmToDip);
        double zoomY = Math.Max(ActualHeight - 2 * FitMarginDip, 1) / (h * MmToDip);
        _zoom = Math.Clamp(Math.Min(zoomX, zoomY), MinZoom, MaxZoom);

        // DIPs per mm:
        double scale = MmToDip * _zoom;
        // Centres the extent: the pan is the screen centre minus where the extent's centre would
        // fall at this scale.
        _panDip = new Vector(
            ActualWidth / 2 - extent.Centre.X * scale,
            ActualHeight / 2 - extent.Centre.Y * scale);
        ViewChanged?.Invoke();
        InvalidateVisual();
    }

    private void ZoomAt(Point screenPoint, double factor)
    {
        var before = ScreenToMm(screenPoint);

        // When the zoom is already at a limit, the clamp leaves it unchanged, so the pan formula
        // gives back the same pan and the view does not drift.
        _zoom = Math.Clamp(_zoom * factor, MinZoom, MaxZoom);

        // Re-anchors the pan so the mm point that was under the cursor maps back to the same
        // screen point at the new zoom. For example, at zoom 4 (about 15.12 DIPs per mm) with pan
        // 0, a cursor at 151.2 DIPs is over 10 mm. After a step to zoom 4.8, pan becomes 151.2 -
        // 10 × 18.14 ≈ -30.2, and 10 mm still lands at 151.2 DIPs.
        _panDip = new Vector(
            screenPoint.X - before.X * MmToDip * _zoom,
            screenPoint.Y - before.Y * MmToDip * _zoom);
        ViewChanged?.Invoke();
        InvalidateVisual();
    }

    /// <summary>Zooms about the cursor, so the point under it stays put.</summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        ZoomAt(e.GetPosition(this), e.Delta > 0 ? 1.2 : 1 / 1.2);
        e.Handled = true;
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        // Taking focus on click is what lets Space, Esc and tool keys reach OnKeyDown.
        Focus();
        // Panning wins over the tool: a left press with Space held never reaches the tool.
        if (e.ChangedButton == MouseButton.Middle || (e.ChangedButton == MouseButton.Left && _spaceDown))
        {
            _panning = true;
            _lastPanPoint = e.GetPosition(this);
            // Capturing the mouse keeps move and up events arriving when the drag leaves the
            // control, so a pan or tool drag always gets its release.
            CaptureMouse();
            e.Handled = true;
        }
        else if (e.ChangedButton == MouseButton.Left)
        {
            PointerDown(ScreenToMm(e.GetPosition(this)));
            CaptureMouse();
            e.Handled = true;
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        var screen = e.GetPosition(this);
        if (_panning)
        {
            _panDip += screen - _lastPanPoint;
            _lastPanPoint = screen;
            ViewChanged?.Invoke();
            InvalidateVisual();
        }
        else PointerMove(ScreenToMm(screen));
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        if (_panning)
        {
            // Any button release ends a pan, even if it is not the one that started it.
            _panning = false;
            ReleaseMouseCapture();
            e.Handled = true;
        }
        else if (e.ChangedButton == MouseButton.Left)
        {
            PointerUp(ScreenToMm(e.GetPosition(this)));
            ReleaseMouseCapture();
            e.Handled = true;
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        if (e.Key == Key.Space)
        {
            _spaceDown = true;
            Cursor = Cursors.Hand;
            e.Handled = true;
            return;
        }
        if (KeyPressed(e.Key)) e.Handled = true;
        else base.OnKeyDown(e);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        if (e.Key == Key.Space)
        {
            _spaceDown = false;
            // Clearing the value returns the cursor to whatever was set before, rather than
            // forcing the default arrow.
            ClearValue(CursorProperty);
            e.Handled = true;
        }
        else base.OnKeyUp(e);
    }

    #endregion

    #region Rendering

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        if (_pendingFit) ZoomToFit();
    }

    protected override void OnRender(DrawingContext dc)
    {
        ArgumentNullException.ThrowIfNull(dc);

        dc.DrawRectangle(FieldBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));
        // The field is filled first, so a zero-sized control still clears to white. The scene is
        // skipped here because the grid bounds and the transform would be meaningless.
        if (ActualWidth < 1 || ActualHeight < 1) return;

        // The whole scene lives in the draft's coordinates (mm); the transform
        // brings it onto the screen (DIPs) at the current zoom and pan.
        var scene = Matrix.Identity;
        // Scale first and translate second, so the pan stays in screen DIPs and is not multiplied
        // by the zoom. This matches ScreenToMm, which subtracts the pan before dividing by the
        // scale.
        scene.Scale(MmToDip * _zoom, MmToDip * _zoom);
        scene.Translate(_panDip.X, _panDip.Y);
        dc.PushTransform(new MatrixTransform(scene));
        // The try/finally pops the transform even if a painter or the tool's ghost throws, so the
        // DrawingContext's push/pop stack stays balanced.
        try
        {
            var renderer = new WpfSchematicRenderer(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            DrawGrid(dc);
            DrawOrigin(renderer);
            DrawBounds(renderer);
            foreach (var graphic in Draft.Graphics)
                DraftPainter.DrawArtwork(graphic, renderer);
            foreach (var pin in Draft.Pins)
            {
                // Sizes are given in screen pixels and converted to mm, so pins, anchors and
                // strokes keep a constant on-screen size at any zoom.
                DraftPainter.DrawPin(renderer, pin.At, pin.Direction, PixelsToMm(3), PixelsToMm(9), PixelsToMm(1.2), DraftPainter.PinColour);
                DraftPainter.DrawPinLabel(renderer, pin, "#000000");
            }
            foreach (var slot in Draft.Slots)
                DraftPainter.DrawAnchor(renderer, slot.At, slot.Key, PixelsToMm(3), PixelsToMm(10), PixelsToMm(1.2), DraftPainter.AnchorColour);
            DrawSelection(renderer);
            // The ghost is drawn last so a tool's preview sits above everything else.
            _tool.DrawGhost(this, renderer);
        }
        finally { dc.Pop(); }
    }

    /// <summary>
    /// Draws the minor and then the major grid, each only while the current zoom
    /// keeps it legible.
    /// </summary>
    private void DrawGrid(DrawingContext dc)
    {
        var topLeft = ScreenToMm(new Point(0, 0));
        var bottomRight = ScreenToMm(new Point(ActualWidth, ActualHeight));
        // The minor level is drawn first so the major lines paint over it where they coincide.
        DrawGridLevel(dc, topLeft, bottomRight, SymbolDrafting.GraphicsGridMm, MinorGridBrush, 0.6);
        DrawGridLevel(dc, topLeft, bottomRight, SymbolDrafting.BaseGridMm, MajorGridBrush, 1);
    }

    private void DrawGridLevel(DrawingContext dc, Point2D topLeft, Point2D bottomRight, double pitchMm, Brush brush, double widthPx)
    {
        // At MinZoom (about 1.89 DIPs per mm) the 1.25 mm minor lines would be about 2.4 DIPs
        // apart, so they are skipped; the 2.5 mm lines, at about 4.7 DIPs, are still drawn.
        if (pitchMm * MmToDip * _zoom < MinGridPitchDip) return;

        // The pen width is in mm under the scene transform, so converting from pixels keeps grid
        // lines at a constant screen thickness.
        var pen = new Pen(brush, PixelsToMm(widthPx));
        pen.Freeze();
        // Starting at the first multiple of the pitch at or past the left edge keeps the lines on
        // the absolute grid, so they do not drift as the view pans. For example, with pitch 2.5
        // and a left edge of -3.1, the first line is at -2.5.
        for (double x = Math.Ceiling(topLeft.X / pitchMm) * pitchMm; x <= bottomRight.X; x += pitchMm)
            dc.DrawLine(pen, new Point(x, topLeft.Y), new Point(x, bottomRight.Y));
        for (double y = Math.Ceiling(topLeft.Y / pitchMm) * pitchMm; y <= bottomRight.Y; y += pitchMm)
            dc.DrawLine(pen, new Point(topLeft.X, y), new Point(bottomRight.X, y));
    }

    /// <summary>Marks the draft's origin with a cross.</summary>
    private void DrawOrigin(ISchematicRenderer renderer)
    {
        DraftPainter.DrawCross(renderer, Point2D.Origin, PixelsToMm(11), PixelsToMm(1.2), DraftPainter.OriginColour);
    }

    /// <summary>Outlines the drawing's bounds, with its size.</summary>
    private void DrawBounds(ISchematicRenderer renderer)
    {
        if (SymbolBounds.BoundsOf(Draft.Graphics, Draft.Pins) is not { } bounds) return;

        renderer.DrawRect(bounds, new StrokeSpec(DraftPainter.QuietColour, PixelsToMm(1), LineStyle.Dashed), null);
        renderer.DrawText(
            $"{bounds.Width:0.###} x {bounds.Height:0.###} mm",
            new Point2D(bounds.X, bounds.Y - PixelsToMm(5)),
            new TextSpec(PixelsToMm(10), TextAnchor.LeftBaseline, DraftPainter.QuietColour, false));
    }

    /// <summary>Outlines the current draft's selection.</summary>
    private void DrawSelection(ISchematicRenderer renderer)
    {
        // Nothing is outlined when there is no selection or the selected item has no extent in the
        // current draft.
        if (_selection is not { } selection || DraftGeometry.ExtentOf(Draft, selection) is not { } rect) return;

        renderer.DrawRect(rect.Inflate(PixelsToMm(4)), new StrokeSpec(DraftPainter.SelectionColour, PixelsToMm(1.5), LineStyle.Solid), null);

        // A selected pin's label box, too, when there is a label to show.
        if (selection.Kind == DraftItemKind.Pin
            && selection.Index >= 0 && selection.Index < Draft.Pins.Count
            && Draft.Pins[selection.Index] is { Label: { Length: > 0 } } pin)
            renderer.DrawRect(DraftGeometry.PinLabelBox(pin), new StrokeSpec(DraftPainter.SelectionColour, PixelsToMm(1), LineStyle.Dashed), null);
    }

    #endregion
}
