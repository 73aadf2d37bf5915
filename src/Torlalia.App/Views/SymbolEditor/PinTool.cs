using System.Windows.Input;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// Places a pin on the 2.5 mm pin grid. A straight click
/// places a pin with its current direction; <c>R</c> cycles
/// <see cref="PinDirection.Right"/> → <see cref="PinDirection.Up"/> →
/// <see cref="PinDirection.Left"/> → <see cref="PinDirection.Down"/> before
/// the next click so the direction is chosen up-front, not patched afterwards.
/// </summary>
public sealed class PinTool : ISymbolEditorTool
{
    /// <summary>
    /// The direction the next placed pin gets — changed with <c>R</c> (see
    /// <see cref="OnKey"/>), carried unchanged from pin to pin once set.
    /// </summary>
    private PinDirection _direction = PinDirection.Right;

    /// <summary>The last snapped cursor position, remembered so <see cref="DrawGhost"/> always has one.</summary>
    private Point2D _cursor;

    /// <inheritdoc />
    public string Name => "Pin";

    /// <inheritdoc />
    public string StatusHint
        => $"Click to place a pin on the {SymbolDrafting.BaseGridMm} mm grid. R cycles direction (now {_direction}). Esc returns to Select.";

    /// <inheritdoc />
    public void OnMouseDown(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // Pins snap with SnapPin, not SnapGraphic, so pin ends sit on the pin grid even where the
        // graphics grid is finer.
        Point2D anchor = ctx.SnapPin(atMm);
        // The same id fills both the pin's id and its name. The id is taken from the draft each
        // time, so a new pin never reuses one still present.
        string id = ctx.Draft.NextPinId();
        // The pin is committed on the press alone, with no drag or confirm step, so each click is
        // its own undoable edit.
        ctx.Commit(ctx.Draft.AddPin(new Pin(id, id, anchor, _direction, 0d, 0d)), "Place pin " + id);
        ctx.SetStatus($"Pin {id} placed at {anchor}, direction {_direction}. {StatusHint}");
        ctx.Invalidate();
    }

    /// <inheritdoc />
    public void OnMouseMove(ISymbolEditorContext ctx, Point2D atMm)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        _cursor = ctx.SnapPin(atMm);
        ctx.Invalidate();
    }

    /// <inheritdoc />
    public void OnMouseUp(ISymbolEditorContext ctx, Point2D atMm) { }

    /// <inheritdoc />
    /// <remarks><c>R</c> steps the pin direction one step through the cycle and redraws the ghost preview.</remarks>
    public bool OnKey(ISymbolEditorContext ctx, Key key)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // Returning false leaves every other key, including Esc, to the host.
        if (key != Key.R)
        {
            return false;
        }

        // The cycle goes Right → Up → Left → Down. The discard arm sends Down, and any other
        // value, back to Right, so the cycle always returns to the start.
        _direction = _direction switch
        {
            PinDirection.Right => PinDirection.Up,
            PinDirection.Up => PinDirection.Left,
            PinDirection.Left => PinDirection.Down,
            _ => PinDirection.Right,
        };
        // The direction shown in the status text is read after the change, so it names the new
        // direction.
        ctx.SetStatus($"Pin direction {_direction}. {StatusHint}");
        ctx.Invalidate();
        return true;
    }

    /// <inheritdoc />
    /// <remarks>No-op: nothing transient to roll back — <see cref="OnMouseDown"/> commits immediately.</remarks>
    public void Cancel(ISymbolEditorContext ctx) { }

    /// <inheritdoc />
    public void DrawGhost(ISymbolEditorContext ctx, ISchematicRenderer renderer)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(renderer);
        DraftPainter.DrawPin(
            renderer,
            _cursor,
            _direction,
            ctx.PixelsToMm(3d),
            ctx.PixelsToMm(9d),
            ctx.PixelsToMm(1.2),
            DraftPainter.PinColour);
    }
}
