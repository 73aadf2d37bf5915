using Torlalia.Core.Documents;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>Copies a page-link arrow as its position, direction, and link-group id.</summary>
public sealed class PageLinkArrowCopier : IElementCopier
{
    public Type ElementType => typeof(PageLinkArrow);

    public IClipboardItem Capture(ElementBase element, PageContext ctx)
    {
        // The cast holds because the registry only hands this copier elements whose exact type is
        // PageLinkArrow.
        PageLinkArrow arrow = (PageLinkArrow)element;
        return new PageLinkArrowItem(arrow.Id, arrow.Position, arrow.Direction, arrow.LinkGroupId);
    }
}
