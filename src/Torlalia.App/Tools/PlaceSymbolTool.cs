/*
 * The _ghost placement is the state shared by every path. Mouse moves give it a grid-snapped
 * position, and R and M rotate or mirror it. DrawOverlay draws the definition's graphics and pin
 * markers through it, and a click commits an instance with that same placement. The commit runs in
 * one named transaction on the undo stack. It embeds the definition if the project lacks it, adds
 * the instance, and links device symbols to an existing or newly created device. It then
 * reconnects loose wire ends that bind to the new instance.
 */
using System.Windows.Input;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Plugs;
using Torlalia.Engine.Terminals;
using Torlalia.Engine.Wiring;
using Torlalia.Rendering;
using Torlalia.Rendering.Symbols;

namespace Torlalia.App.Tools;

// Placing symbols from the palette. The symbol follows the mouse as a ghost —
// outline in accent colour, pin ends marked — and a click drops it at the
// base grid. R rotates the ghost, M mirrors it.
public sealed class PlaceSymbolTool : ITool
{
    /// <summary>
    /// The placement is never reset after a click, so the next symbol keeps the current rotation
    /// and mirroring.
    /// </summary>
    private Placement _ghost = Placement.AtPoint(Point2D.Origin);
    /// <summary>
    /// False until the first move and again after Cancel. It hides the ghost but does not stop a
    /// click from placing.
    /// </summary>
    private bool _visible;

    public PlaceSymbolTool(SymbolDefinition definition)
    {
        Definition = definition;
    }

    public SymbolDefinition Definition { get; }

    public string Name => $"Place {Definition.Name}";

    public string StatusHint =>
        $"Click to place {Definition.Name}. R rotates, M mirrors; Esc or "
        + "right-click stops placing.";

    public void OnMouseDown(IToolContext ctx, Point2D atMm, bool shift)
    {
        var document = ctx.Document;
        // The symbol is embedded in the project on its first placement; a
        // project that already carries its own copy keeps that copy.
        var hadEmbedded = document.Project.EmbeddedSymbols
            .GetValueOrDefault(Definition.Id);

        // Every command executed inside this using block belongs to one transaction labelled with
        // the symbol name, which ends when it is disposed.
        using (document.Stack.BeginTransaction($"Place {Definition.Name}"))
        {
            // An existing embedded copy is kept even if its version differs from the library
            // definition; that case is reported after the transaction.
            if (hadEmbedded is null)
                document.Stack.Execute(new EmbedSymbolCommand(Definition));

            var add = new AddSymbolCommand(
                document.CurrentPage.Id, Definition.Id, _ghost,
                $"Place {Definition.Name}");
            document.Stack.Execute(add);

            // The instance is read back from the page. Resource-slot symbols, terminals and plugs
            // skip device linking and go straight to the wire-end step.
            if (Definition.FunctionSlotKind != FunctionSlotKind.Resource
                && document.CurrentPage.FindElement(add.ElementId)
                    is SymbolInstance placed
                && !TerminalSymbols.IsTerminal(document.Project, placed)
                && !PlugSymbols.IsPlug(document.Project, placed))
            {
                // A device symbol joins a device now: a new device is created
                // when the plan asks for one, then the instance takes its slot.
                var plan = document.Linker.Plan(
                    placed, document.Tags.NextTag(Definition.DefaultClassKey));
                // The plan's device id is used unless the plan asks for a new device, in which
                // case the created device's id replaces it.
                var deviceId = plan.DeviceId;
                if (plan.Action == TagLinkAction.CreateDevice)
                {
                    var create = new AddDeviceCommand(
                        plan.Tag, plan.ClassKey, plan.NewDeviceSlots);
                    document.Stack.Execute(create);
                    deviceId = create.DeviceId;
                }

                // The instance takes the slot the plan chose, whether the device already existed
                // or was just created.
                document.Stack.Execute(
                    new AssignInstanceToDeviceCommand(
                        add.ElementId, deviceId, plan.SlotId));
            }

            // Loose wire ends that bind to the dropped symbol are reconnected
            // to it.
            if (document.CurrentPage.FindElement(add.ElementId)
                is SymbolInstance dropped)
            {
                // This runs for every placed symbol, including those that skipped device linking.
                // Each rebound wire end is its own command in the transaction.
                foreach (var bond in LooseEndBindings.ForInstance(
                             document.Project, document.CurrentPage, dropped))
                {
                    document.Stack.Execute(new SetWireEndCommand(
                        bond.WireId, bond.AtStart, bond.Reference, bond.At,
                        $"Place {Definition.Name}"));
                }
            }
        }

        // The message appears only when the project already had a copy of this symbol with a
        // different version than the library's.
        if (hadEmbedded is not null && hadEmbedded.Version != Definition.Version)
        {
            ctx.SetStatus(
                $"Placed this project's own {hadEmbedded.Name} (version "
                + $"{hadEmbedded.Version} — the library has version "
                + $"{Definition.Version}).");
        }

        ctx.InvalidateOverlay();
    }

    public void OnMouseMove(IToolContext ctx, Point2D atMm)
    {
        var grid = ctx.Document.Project.Settings.BaseGridMm;
        // Only the position changes here; the orientation set by R and M is carried by the
        // placement.
        _ghost = _ghost.MovedTo(atMm.SnappedTo(grid));
        _visible = true;
        ctx.InvalidateOverlay();
    }

    public void OnMouseUp(IToolContext ctx, Point2D atMm)
    {
    }

    /// <summary>
    /// Handled keys return true so the app shortcuts do not also act on R or M.
    /// </summary>
    public bool OnKey(IToolContext ctx, Key key)
    {
        switch (key)
        {
            case Key.R:
                _ghost = _ghost.Rotated(1);
                ctx.InvalidateOverlay();
                return true;
            case Key.M:
                _ghost = _ghost.Mirrored();
                ctx.InvalidateOverlay();
                return true;
            default:
                return false;
        }
    }

    public void Cancel(IToolContext ctx)
    {
        _visible = false;
        ctx.InvalidateOverlay();
    }

    public void DrawOverlay(IToolContext ctx, ISchematicRenderer renderer)
    {
        if (!_visible) return;

        // The outline width is fixed in millimetres. Pin markers use PixelsToMm instead, so they
        // stay the same size on screen at any zoom.
        var stroke = new StrokeSpec("#2F5E8D", 0.35, LineStyle.Solid);
        foreach (var primitive in Definition.Graphics)
            DrawGhostPrimitive(PlacedSymbol.Transform(primitive, _ghost), stroke, renderer);

        // Pin ends marked small, so the user sees where connections will go.
        foreach (var pin in Definition.Pins)
        {
            var p = _ghost.Apply(pin.At);
            // Half-width of the pin marker: 3 pixels, giving a square 6 pixels across centred on
            // the pin end.
            var tick = ctx.PixelsToMm(3.0);
            renderer.DrawRect(
                new Rect2D(p.X - tick, p.Y - tick, 2 * tick, 2 * tick),
                new StrokeSpec("#2F8F3B", ctx.PixelsToMm(1.2), LineStyle.Solid),
                fillHex: null);
        }
    }

    // Primitives arrive already placement-transformed; filled ones are
    // filled in the stroke colour.
    private static void DrawGhostPrimitive(
        GraphicPrimitive primitive, StrokeSpec stroke, ISchematicRenderer r)
    {
        // Filled primitives reuse the stroke colour as fill; unfilled ones pass null.
        var fill = primitive.IsFilled() ? stroke.ColourHex : null;
        switch (primitive)
        {
            case LinePrimitive line:
                r.DrawLine(line.A, line.B, stroke);
                break;
            case RectPrimitive rect:
                r.DrawRect(rect.Rect, stroke, fill);
                break;
            case CirclePrimitive circle:
                r.DrawCircle(circle.Centre, circle.Radius, stroke, fill);
                break;
            case ArcPrimitive arc:
                r.DrawArc(arc.Centre, arc.Radius, arc.StartDeg, arc.SweepDeg, stroke, fill);
                break;
            case PolylinePrimitive polyline:
                r.DrawPolyline(polyline.Points, stroke, fill);
                break;
            case TextPrimitive text:
                // Text takes no fill and is anchored bottom-left at its point. A primitive type
                // not listed here draws nothing.
                r.DrawText(text.Text, text.At,
                    new TextSpec(text.HeightMm, TextAnchor.BottomLeft, stroke.ColourHex));
                break;
        }
    }
}
