/*
 * Pastes a copied location outline by shifting only its top-left corner through the paste offset
 * and rebuilding the rectangle with the copied width and height.
 */
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>A copied location outline.</summary>
public sealed record LocationOutlineItem(ElementId SourceId, Rect2D Bounds, string Name, Point2D? NameOffset) : IClipboardItem
{
    public int PasteOrder => 0;

    public ElementId Paste(PasteContext ctx)
    {
        Point2D origin = ctx.Offset(new Point2D(Bounds.X, Bounds.Y));
        // The name and the label offset pass through unchanged, so the label offset is never
        // shifted by the paste offset.
        AddLocationOutlineCommand command = new(ctx.TargetPageId, new Rect2D(origin.X, origin.Y, Bounds.Width, Bounds.Height), Name, NameOffset);
        ctx.Stack.Execute(command);
        return command.ElementId;
    }
}
