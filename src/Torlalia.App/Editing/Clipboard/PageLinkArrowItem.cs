/*
 * Pastes a copied page-link arrow at its offset-shifted position, reusing the copied direction and
 * link-group id as they are, through an add command executed on the context's stack.
 */
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>A copied page-link arrow.</summary>
public sealed record PageLinkArrowItem(ElementId SourceId, Point2D Position, LinkDirection Direction, string LinkGroupId) : IClipboardItem
{
    public int PasteOrder => 0;

    public ElementId Paste(PasteContext ctx)
    {
        AddPageLinkArrowCommand command = new(ctx.TargetPageId, ctx.Offset(Position), Direction, LinkGroupId);
        ctx.Stack.Execute(command);
        return command.ElementId;
    }
}
