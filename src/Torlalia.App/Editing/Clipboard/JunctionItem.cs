/*
 * Pastes a copied junction into the target page by running an add-junction command on the
 * context's stack at the position shifted by the paste offset.
 */
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>A copied junction.</summary>
public sealed record JunctionItem(ElementId SourceId, Point2D Position) : IClipboardItem
{
    public int PasteOrder => 0;

    public ElementId Paste(PasteContext ctx)
    {
        AddJunctionCommand command = new(ctx.TargetPageId, ctx.Offset(Position));
        ctx.Stack.Execute(command);
        return command.ElementId;
    }
}
