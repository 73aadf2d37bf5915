using Torlalia.Core.Documents;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>Copies a location outline as its bounds, name, and label offset.</summary>
public sealed class LocationOutlineCopier : IElementCopier
{
    public Type ElementType => typeof(LocationOutline);

    public IClipboardItem Capture(ElementBase element, PageContext ctx)
    {
        // The cast holds because the registry only hands this copier elements whose exact type is
        // LocationOutline.
        LocationOutline outline = (LocationOutline)element;
        return new LocationOutlineItem(outline.Id, outline.Bounds, outline.Name, outline.NameOffset);
    }
}
