/*
 * Hosts one world container holding three layers in back-to-front order: the sheet, one visual per
 * element, and the overlay. A single matrix transform on that container maps page millimetres to
 * screen DIPs. Attach subscribes to the document's change, selection and page events and rebuilds
 * everything. After that, OnDocumentChanged patches single element visuals and the spatial hash,
 * and falls back to a full rebuild for change kinds it has no case for. Mouse and key input is
 * converted to page millimetres and handed to the ToolManager, except middle-button panning and
 * wheel zooming, which the canvas handles itself. Tools call back through IToolContext for hit
 * tests, snapping, status text and overlay redraws.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Torlalia.App.Documents;
using Torlalia.App.Rendering;
using Torlalia.App.Tools;
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine;
using Torlalia.Engine.Bounds;
using Torlalia.Engine.Connectivity;
using Torlalia.Engine.HitTesting;
using Torlalia.Engine.Snapping;
using Torlalia.Rendering;
using Torlalia.Rendering.Sheet;

namespace Torlalia.App.Canvas;

/// <summary>
/// The zoomable, pannable schematic view (design-principles #2, #14): page renders at true mm scale
/// under a screen-DPI-aware world transform. Devices and elements live under per-element
/// <see cref="DrawingVisual"/>s (invalidated only when the document model reports a change); the
/// overlay — selection, snaps, tool previews — is a second visual layer driven purely by view state.
/// </summary>
public sealed class SchematicCanvas : FrameworkElement, IToolContext
{
    /// <summary>
    /// 96 / 25.4 ≈ 3.78 DIPs per millimetre, so at zoom 1 a 297 mm sheet edge spans about 1123
    /// DIPs.
    /// </summary>
    private const double MmToDip = 96.0 / 25.4;     // design units are millimetres; WPF DIPs are 1/96 inch
    private const double MinZoom = 0.1;
    private const double MaxZoom = 16.0;

    /// <summary>
    /// VisualChildrenCount and GetVisualChild expose only this collection, so a visual not
    /// reachable from _world is never rendered.
    /// </summary>
    private readonly VisualCollection _visuals;
    private readonly ContainerVisual _world = new();
    private readonly DrawingVisual _sheetVisual = new();
    private readonly ContainerVisual _elementHost = new();
    private readonly DrawingVisual _overlayVisual = new();
    /// <summary>
    /// One visual per element on the current page, so a change to one element re-renders only that
    /// visual; cleared together with the host's children on every full rebuild.
    /// </summary>
    private readonly Dictionary<ElementId, DrawingVisual> _elementVisuals = [];
    private readonly ElementRendererRegistry _renderers = StandardRendererSet.CreateRegistry();
    private readonly ElementBoundsRegistry _bounds = ElementBoundsRegistry.CreateDefault();
    /// <summary>
    /// Spatial index over the current page's elements that HitTest searches; OnDocumentChanged
    /// keeps it in step and page switches rebuild it.
    /// </summary>
    private readonly SpatialHash _hash;
    private readonly HitTester _hitTester = new(ElementHitTesterRegistry.CreateDefault());
    private readonly SnapEngine _snapEngine = SnapEngine.CreateDefault();
    private AppDocument? _document;

    private double _zoom = 1.0;
    private bool _showSymbolLinks = true;
    /// <summary>
    /// Screen position, in DIPs, of the page origin; ScreenToMm subtracts it before dividing by the
    /// scale.
    /// </summary>
    private Vector _panDip;                          // world→screen translation, DIPs
    private Point _lastPanPoint;
    private bool _panning;
    /// <summary>
    /// Set by a right-press that a tool consumed; the matching release reads it to swallow that
    /// release too, then clears it.
    /// </summary>
    private bool _rightButtonClaimed;           // this right-press opened a drawing (cancels a pan)

    public SchematicCanvas()
    {
        // Children are added after _world, in the order sheet, elements, overlay, which makes the
        // overlay paint above every element.
        _visuals = new VisualCollection(this) { _world };
        _world.Children.Add(_sheetVisual);
        _world.Children.Add(_elementHost);
        _world.Children.Add(_overlayVisual);
        // Built in the constructor rather than as a field initializer because it needs the _bounds
        // registry.
        _hash = new SpatialHash(_bounds, SpatialHash.DefaultBucketMm);
        // The canvas passes itself as the tool context, so tools reach HitTest, Snap, SetStatus
        // and InvalidateOverlay through it.
        Tools = new ToolManager(this, new PointerTool());
        Focusable = true;
        ClipToBounds = true;
    }

    public AppDocument? Document => _document;
    public double Zoom => _zoom;
    public ToolManager Tools { get; }
    /// <summary>
    /// Assigning the current value does nothing; a real change only redraws the overlay, because
    /// the links live there and not in element visuals.
    /// </summary>
    public bool ShowSymbolLinks { get => _showSymbolLinks; set { if (_showSymbolLinks == value) { return; } _showSymbolLinks = value; RedrawOverlay(); } }

    /// <summary>Raised with a one-line hint for the status bar (the pointer off the sheet, a tool's instructions).</summary>
    public event Action<string>? StatusChanged;
    /// <summary>Raised with the cursor position (page mm) as it moves over the sheet.</summary>
    public event Action<Point2D>? CursorMoved;
    /// <summary>Raised when the view changes (pan, zoom, fit) so the window can refresh view-dependent state (toolbar toggles, status zoom).</summary>
    public event Action? ViewChanged;

    /// <summary>
    /// Tools see a non-null document; a tool call made before Attach throws here instead of
    /// receiving null.
    /// </summary>
    AppDocument IToolContext.Document => _document ?? throw new InvalidOperationException("No document attached.");

    /// <summary>
    /// Converts a DIP count to page mm at the current zoom; at zoom 2, 3 DIPs is 3 / (3.78 × 2) ≈
    /// 0.40 mm, so cue sizes stay constant on screen while zooming.
    /// </summary>
    public double PixelsToMm(double pixels) => pixels / (MmToDip * _zoom);

    public HitResult? HitTest(Point2D atMm, double toleranceMm) =>
        _document is null ? null : _hitTester.HitTest(_hash, atMm, toleranceMm);

    /// <summary>
    /// The excluded ids are passed to the SnapContext as a set; with no document attached the
    /// result is null.
    /// </summary>
    public SnapCandidate? Snap(Point2D cursorMm, double toleranceMm, params ElementId[] excluded) =>
        _document is null ? null
            : _snapEngine.Snap(cursorMm, toleranceMm, new SnapContext(new PageContext(_document.Project, _document.CurrentPage), excluded.ToHashSet()));

    public void InvalidateOverlay() => RedrawOverlay();

    public void ReturnToPointer() => Tools.ReturnToPointer();

    public void SetStatus(string message) => StatusChanged?.Invoke(message);

    public void Attach(AppDocument document)
    {
        // Unhooking the previous document's handlers first stops its later changes from redrawing
        // this canvas.
        if (_document is not null)
        {
            _document.Changes.Changed -= OnDocumentChanged;
            _document.SelectionChanged -= RedrawOverlay;
            _document.CurrentPageChanged -= OnCurrentPageChanged;
        }

        _document = document;
        document.Changes.Changed += OnDocumentChanged;
        document.SelectionChanged += RedrawOverlay;
        document.CurrentPageChanged += OnCurrentPageChanged;
        // Rebuild before fitting; ZoomToFit does nothing while the canvas is still unsized, and
        // OnRenderSizeChanged fits it on the first layout instead.
        RebuildAllVisuals();
        ZoomToFit();
    }

    /// <summary>
    /// The document switched pages wholesale: drop the previous page's visuals and spatial index (a per-event diff is
    /// unreliable across a page swap) and fit the canvas to the new page.
    /// </summary>
    private void OnCurrentPageChanged()
    {
        // A wire in progress belongs to the page it was started on.
        if (Tools.Active is WireTool)
        {
            // The wire is cancelled before the rebuild, while the old page is still current.
            Tools.Active.Cancel(this);
        }
        RebuildAllVisuals();
        ZoomToFit();
    }

    /// <summary>
    /// Both contexts are created on every access so they always refer to the document's current
    /// page; callers must have checked _document first.
    /// </summary>
    private PageContext PageCtx => new(_document!.Project, _document.CurrentPage);
    private RenderContext RenderCtx => new(_document!.Project, _document.CurrentPage) { CrossReferences = _document.CrossReferences };

    private void OnDocumentChanged(DocumentChange change)
    {
        if (_document is null)
        {
            return;
        }
        switch (change)
        {
            // An addition or removal on another page fails this guard and falls through to the
            // default branch, which rebuilds the current page in full.
            case ElementAdded added when added.PageId == _document.CurrentPage.Id:
                AddElementVisual(added.ElementId);
                _hash.Update(added.ElementId);
                break;
            case ElementRemoved removed when removed.PageId == _document.CurrentPage.Id:
                RemoveElementVisual(removed.ElementId);
                _hash.Remove(removed.ElementId);
                break;
            // No page guard: RedrawElementVisual returns early for an id that has no visual on
            // this page.
            case ElementModified modified:
                RedrawElementVisual(modified.ElementId);
                _hash.Update(modified.ElementId);
                break;
            // A page-level change redraws the sheet layer and reindexes every element from
            // scratch.
            case PageModified:
                RedrawSheet();
                _hash.Rebuild(PageCtx);
                break;
            // A symbol's new version changes the artwork and bounds of every instance placed from it.
            case EmbeddedSymbolsChanged:
                _hash.Rebuild(PageCtx);
                break;
            // Any change kind without its own case first has the document ensure its current page
            // is valid, and then everything is rebuilt.
            default:
                _document.EnsureCurrentPageValid();
                RebuildAllVisuals();
                break;
        }
        // Device changes reach the default rebuild above and also get the instance redraw here,
        // since instance artwork depends on device data.
        if (change is ElementAdded or ElementRemoved or ElementModified or PageModified or EmbeddedSymbolsChanged or DeviceAdded or DeviceModified or DeviceRemoved)
        {
            RedrawAllInstanceVisuals();
        }
        // Always last, because unconnected pins, the net highlight and selection boxes are all
        // derived from the document.
        RedrawOverlay();
    }

    /// <summary>Symbol instance visuals depend on catalog data and cross-page links; redraw them after any document change.</summary>
    private void RedrawAllInstanceVisuals()
    {
        if (_document is null)
        {
            return;
        }
        foreach (ElementBase element in _document.CurrentPage.Elements)
        {
            if (element is SymbolInstance)
            {
                RedrawElementVisual(element.Id);
            }
        }
    }

    /// <summary>Recompute derived document state (cross references, and through them symbol visuals) after a catalog or library change.</summary>
    public void RefreshDerived()
    {
        if (_document is null)
        {
            return;
        }
        // Derived data is invalidated before the symbol visuals that show it are redrawn.
        _document.XRef.Invalidate();
        RedrawAllInstanceVisuals();
        RedrawOverlay();
    }

    private void RebuildAllVisuals()
    {
        if (_document is null)
        {
            return;
        }
        // Clearing the host and the map together keeps them one-to-one.
        _elementHost.Children.Clear();
        _elementVisuals.Clear();
        RedrawSheet();
        foreach (ElementBase element in _document.CurrentPage.Elements)
        {
            AddElementVisual(element.Id);
        }
        // Reindexing comes after the visuals are rebuilt, and the overlay redraw comes last.
        _hash.Rebuild(PageCtx);
        RedrawOverlay();
    }

    private void AddElementVisual(ElementId id)
    {
        DrawingVisual visual = new();
        _elementVisuals[id] = visual;
        _elementHost.Children.Add(visual);
        RedrawElementVisual(id);
    }

    private void RemoveElementVisual(ElementId id)
    {
        // Removing an id that has no visual does nothing.
        if (_elementVisuals.Remove(id, out DrawingVisual? visual))
        {
            _elementHost.Children.Remove(visual);
        }
    }

    private void RedrawElementVisual(ElementId id)
    {
        // Ids with no visual here, or no longer found on the current page, are ignored.
        if (_document is null || !_elementVisuals.TryGetValue(id, out DrawingVisual? visual))
        {
            return;
        }
        ElementBase? element = _document.CurrentPage.FindElement(id);
        if (element is null)
        {
            return;
        }
        using DrawingContext dc = visual.RenderOpen();
        _renderers.Render(element, RenderCtx, new WpfSchematicRenderer(dc, PixelsPerDip()));
    }

    private void RedrawSheet()
    {
        if (_document is null)
        {
            return;
        }
        using DrawingContext dc = _sheetVisual.RenderOpen();
        WpfSchematicRenderer renderer = new(dc, PixelsPerDip());
        Rect2D sheet = SheetLayoutSheet();
        // Drawn in mm; the world transform does the scaling.
        dc.DrawRectangle(Brushes.White, pen: null, new Rect(sheet.X, sheet.Y, sheet.Width, sheet.Height));
        // Paint order: white sheet, then grid dots, then the sheet renderer on top.
        DrawGridDots(dc);
        SheetRenderer.Render(RenderCtx, renderer);
    }

    private Rect2D SheetLayoutSheet() => SheetLayout.Sheet(_document!.CurrentPage);

    /// <summary>The grid as discrete snap-point dots at twice the document base grid, design-principles #2 — no continuous snap rectangles.</summary>
    private void DrawGridDots(DrawingContext dc)
    {
        Rect2D drawingArea = SheetLayout.DrawingArea(_document!.CurrentPage);
        // For example, a 2.5 mm base grid gives dots every 5 mm.
        double pitch = _document.Project.Settings.BaseGridMm * 2;
        SolidColorBrush dotBrush = new(Color.FromRgb(200, 200, 200));
        dotBrush.Freeze();
        // Ceiling × pitch aligns dots to whole multiples of the pitch measured from the page
        // origin, not from the area's corner; X = 12 with pitch 5 puts the first column at 15.
        for (double x = Math.Ceiling(drawingArea.X / pitch) * pitch; x <= drawingArea.Right; x += pitch)
        {
            for (double y = Math.Ceiling(drawingArea.Y / pitch) * pitch; y <= drawingArea.Bottom; y += pitch)
            {
                // The radius is fixed in page mm, so dots grow and shrink with the zoom.
                dc.DrawEllipse(dotBrush, pen: null, new Point(x, y), 0.12, 0.12);
            }
        }
    }

    private void RedrawOverlay()
    {
        using DrawingContext dc = _overlayVisual.RenderOpen();
        if (_document is null)
        {
            return;
        }
        WpfSchematicRenderer renderer = new(dc, PixelsPerDip());
        // Call order sets stacking: links and pin markers at the bottom, then the net highlight,
        // then selection cues, and the active tool's preview on top.
        DrawSymbolLinks(renderer);
        DrawUnconnectedPins(renderer);
        DrawNetHighlight(renderer);
        foreach (ElementId id in _document.Selection)
        {
            ElementBase? element = _document.CurrentPage.FindElement(id);
            if (element is null)
            {
                continue;
            }
            // Inflating by the mm equivalent of 3 DIPs keeps the halo just outside the element at
            // any zoom.
            Rect2D box = _bounds.Of(element, PageCtx).Inflate(PixelsToMm(3));
            SelectionCues.Draw(element, box, renderer, new StrokeSpec("#2F5E8D", PixelsToMm(1.5)));
        }
        Tools.DrawOverlay(renderer);
    }

    /// <summary>Faint dashed links between the symbols of one multi-unit device, the same "related marks are visibly linked" cue as the output's open-ended connector pair.</summary>
    private void DrawSymbolLinks(WpfSchematicRenderer renderer)
    {
        if (_document is null || !ShowSymbolLinks)
        {
            return;
        }
        StrokeSpec style = new("#9AA9BC", PixelsToMm(1), LineStyle.Dashed);
        foreach (IReadOnlyList<Point2D> chain in SymbolLinks.Segments(_document.CurrentPage))
        {
            renderer.DrawPolyline(chain, style);
        }
    }

    /// <summary>Unconnected pin ends on the current page: small red squares (#7, #17).</summary>
    private void DrawUnconnectedPins(WpfSchematicRenderer renderer)
    {
        if (_document is null)
        {
            return;
        }
        // A half-size of 2.5 DIPs gives a 5-DIP square centred on the pin end.
        double half = PixelsToMm(2.5);
        StrokeSpec style = new("#C0392B", PixelsToMm(1));
        foreach (UnconnectedPin pin in _document.Nets.UnconnectedPinsOn(_document.CurrentPage))
        {
            renderer.DrawRect(new Rect2D(pin.At.X - half, pin.At.Y - half, 2 * half, 2 * half), style);
        }
    }

    /// <summary>Selecting a wire highlights its whole net (#16) — and since connectivity is page-spanning (#7), so can the highlight.</summary>
    private void DrawNetHighlight(WpfSchematicRenderer renderer)
    {
        // Only a single selection highlights a net.
        if (_document is null || _document.Selection.Count != 1)
        {
            return;
        }
        // A net can span pages, but only its members on the current page are drawn below.
        Net? net = _document.Nets.NetOf(_document.Selection.First());
        if (net is null)
        {
            return;
        }
        StrokeSpec highlight = new("#E8A33D", PixelsToMm(4));
        foreach (ElementBase element in _document.CurrentPage.Elements)
        {
            if (!net.Contains(element.Id))
            {
                continue;
            }
            switch (element)
            {
                case Wire wire:
                    renderer.DrawPolyline(wire.Vertices, highlight);
                    break;
                case Junction junction:
                    renderer.DrawCircle(junction.Position, PixelsToMm(4), highlight);
                    break;
                case PageLinkArrow link:
                    renderer.DrawCircle(link.Position, PixelsToMm(4), highlight);
                    break;
            }
        }
    }

    /// <summary>
    /// Device pixels per DIP for this element's monitor, passed to every renderer.
    /// </summary>
    private double PixelsPerDip() => VisualTreeHelper.GetDpi(this).PixelsPerDip;

    private void ApplyViewTransform()
    {
        // Scale first, then translate: screen = mm × MmToDip × zoom + pan, which ScreenToMm
        // inverts exactly.
        Matrix matrix = Matrix.Identity;
        matrix.Scale(MmToDip * _zoom, MmToDip * _zoom);
        matrix.Translate(_panDip.X, _panDip.Y);
        _world.Transform = new MatrixTransform(matrix);
        // Raised on every transform update, including each mouse move while panning.
        ViewChanged?.Invoke();
    }

    private Point2D ScreenToMm(Point screen) =>
        new((screen.X - _panDip.X) / (MmToDip * _zoom), (screen.Y - _panDip.Y) / (MmToDip * _zoom));

    public void ZoomToFit()
    {
        // Before layout ActualWidth is 0, and the fit would give a meaningless zoom.
        if (_document is null || ActualWidth < 1 || ActualHeight < 1)
        {
            return;
        }
        Rect2D sheet = SheetLayoutSheet();
        const double margin = 20;    // DIPs
        // Example: a 1000×700 DIP canvas and a 420×297 mm sheet give zoomX ≈ 960/1587 ≈ 0.605 and
        // zoomY ≈ 660/1122 ≈ 0.588; the smaller wins, and the pan centres the roughly 933×660 DIP
        // page at (33, 20).
        double zoomX = (ActualWidth - 2 * margin) / (sheet.Width * MmToDip);
        double zoomY = (ActualHeight - 2 * margin) / (sheet.Height * MmToDip);
        _zoom = Math.Clamp(Math.Min(zoomX, zoomY), MinZoom, MaxZoom);
        _panDip = new Vector(
            (ActualWidth - sheet.Width * MmToDip * _zoom) / 2,
            (ActualHeight - sheet.Height * MmToDip * _zoom) / 2);
        ApplyViewTransform();
        RedrawOverlay();
    }

    /// <summary>
    /// The target zoom is turned into a factor relative to the current zoom and anchored at the
    /// canvas centre.
    /// </summary>
    public void ZoomTo(double zoom) => ZoomAt(new Point(ActualWidth / 2, ActualHeight / 2), zoom / _zoom);

    private void ZoomAt(Point screenPoint, double factor)
    {
        // The page point under the anchor is captured before the zoom changes; the pan is then
        // solved with the clamped zoom, so that point stays under the anchor even at MinZoom or
        // MaxZoom.
        Point2D anchorMm = ScreenToMm(screenPoint);
        _zoom = Math.Clamp(_zoom * factor, MinZoom, MaxZoom);
        _panDip = new Vector(
            screenPoint.X - anchorMm.X * MmToDip * _zoom,
            screenPoint.Y - anchorMm.Y * MmToDip * _zoom);
        ApplyViewTransform();
        RedrawOverlay();
    }

    // ------------------------------------------------------------ input

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        // Only the wheel's direction counts: each event scales by 1.2 or 1/1.2 around the cursor,
        // whatever the Delta magnitude.
        ZoomAt(e.GetPosition(this), e.Delta > 0 ? 1.2 : 1.0 / 1.2);
        e.Handled = true;
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // Taking focus lets key presses reach OnKeyDown.
        Focus();
        if (e.ChangedButton == MouseButton.Middle)
        {
            _panning = true;
            _lastPanPoint = e.GetPosition(this);
            // Capture keeps pan moves and the release arriving when the pointer leaves the
            // control.
            CaptureMouse();
            e.Handled = true;
            return;
        }
        if (e.ChangedButton == MouseButton.Right)
        {
            // A drawing in progress eats the first right-press (cancel the figure, keep the tool). Otherwise let it reach ContextRequested, the only path to the
            // context menu.
            _rightButtonClaimed = Tools.CancelFromRightButton();
            // An unclaimed press stays unhandled so the context menu can still open.
            e.Handled = _rightButtonClaimed;
            return;
        }
        if (e.ChangedButton == MouseButton.Left && _document is not null)
        {
            Point2D at = ScreenToMm(e.GetPosition(this));
            // WPF reports the first press of a double click with ClickCount 1, so tools receive
            // MouseDown before DoubleClick.
            if (e.ClickCount == 2)
            {
                Tools.DoubleClick(at);
            }
            else
            {
                Tools.MouseDown(at, Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
            }
            CaptureMouse();
            e.Handled = true;
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        Point screenPoint = e.GetPosition(this);
        if (_panning)
        {
            // The overlay sits inside _world and moves with the transform, so panning needs no
            // overlay redraw.
            _panDip += screenPoint - _lastPanPoint;
            _lastPanPoint = screenPoint;
            ApplyViewTransform();
            return;
        }
        if (_document is null)
        {
            return;
        }
        Point2D cursorMm = ScreenToMm(screenPoint);
        // Only raised when not panning, in page mm.
        CursorMoved?.Invoke(cursorMm);
        Tools.MouseMove(cursorMm);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Middle && _panning)
        {
            _panning = false;
            ReleaseMouseCapture();
            e.Handled = true;
            return;
        }
        if (e.ChangedButton == MouseButton.Right)
        {
            e.Handled = _rightButtonClaimed;     // pair the claimed press (this also stops an owner UP reaching a context menu) and reset
            _rightButtonClaimed = false;
            return;
        }
        if (e.ChangedButton == MouseButton.Left && _document is not null)
        {
            Tools.MouseUp(ScreenToMm(e.GetPosition(this)));
            // Capture is released only after the tool has seen the release.
            ReleaseMouseCapture();
            e.Handled = true;
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Tools get each key first; keys they decline go to the base handler.
        if (_document is not null && Tools.Key(e.Key))
        {
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }

    protected override int VisualChildrenCount => _visuals.Count;
    protected override System.Windows.Media.Visual GetVisualChild(int index) => _visuals[index];

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // A previous width of 0 marks the first layout, which catches an Attach made before the
        // control was sized; later resizes keep the current zoom and pan.
        if (sizeInfo.PreviousSize.Width == 0 && _document is not null)
        {
            ZoomToFit();
        }
    }

    /// <summary>
    /// An element's own OnRender drawing lies beneath its visual children, so this backdrop stays
    /// behind all the world layers.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        // Background: the surround behind the page (design-principles #14's blue-gray backdrop).
        dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(138, 143, 152)), null, new Rect(0, 0, ActualWidth, ActualHeight));
    }
}
