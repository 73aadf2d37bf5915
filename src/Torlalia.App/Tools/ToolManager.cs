using System.Windows.Input;
using Torlalia.Core.Geometry;
using Torlalia.Rendering;

namespace Torlalia.App.Tools;

/// <summary>
/// Holds the canvas's active tool and hands it every input the canvas receives. The pointer is the
/// tool the others return to.
/// </summary>
public sealed class ToolManager
{
    private readonly IToolContext _ctx;

    public ToolManager(IToolContext ctx, ITool pointer)
    {
        _ctx = ctx;
        Pointer = pointer;
        Active = pointer;
    }

    public ITool Pointer { get; }

    public ITool Active { get; private set; }

    /// <summary>Raised after every <see cref="Activate"/>, so the ribbon can check the active tool's button.</summary>
    public event Action? ActiveChanged;

    /// <summary>
    /// Cancels the old tool and installs <paramref name="tool"/>. Input handed on afterwards reaches the new
    /// tool, even when this runs inside the old tool's own handler.
    /// </summary>
    public void Activate(ITool tool)
    {
        Active.Cancel(_ctx);
        Active = tool;
        _ctx.SetStatus(tool.StatusHint);
        _ctx.InvalidateOverlay();
        ActiveChanged?.Invoke();
    }

    public void ReturnToPointer() => Activate(Pointer);

    public void MouseDown(Point2D atMm, bool shift = false) => Active.OnMouseDown(_ctx, atMm, shift);

    public void MouseMove(Point2D atMm) => Active.OnMouseMove(_ctx, atMm);

    public void MouseUp(Point2D atMm) => Active.OnMouseUp(_ctx, atMm);

    public void DoubleClick(Point2D atMm) => Active.OnDoubleClick(_ctx, atMm);

    /// <summary>
    /// The active tool sees the key first. Esc it leaves unhandled cancels it and returns to the pointer,
    /// which also abandons a pointer drag.
    /// </summary>
    public bool Key(Key key)
    {
        if (Active.OnKey(_ctx, key))
        {
            return true;
        }
        if (key != System.Windows.Input.Key.Escape)
        {
            return false;
        }
        ReturnToPointer();
        return true;
    }

    /// <summary>
    /// A right press cancels what the active tool has half-drawn and keeps the tool. Claimed (true) for
    /// every tool but the pointer, whose right press goes on to the context menu.
    /// </summary>
    public bool CancelFromRightButton()
    {
        Active.Cancel(_ctx);
        return Active != Pointer;
    }

    public void DrawOverlay(ISchematicRenderer renderer) => Active.DrawOverlay(_ctx, renderer);
}
