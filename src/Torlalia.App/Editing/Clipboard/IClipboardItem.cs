using Torlalia.Core;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// One copied element. Carries every value needed to rebuild the element, independent of the project
/// it came from, and places it into a target page when pasted.
/// </summary>
public interface IClipboardItem
{
    /// <summary>The element the copy was taken from.</summary>
    ElementId SourceId { get; }

    /// <summary>Relative stacking value of the copied element.</summary>
    int PasteOrder { get; }

    /// <summary>The device this graphic carried, or null.</summary>
    DeviceId? LinkedDeviceId => null;

    /// <summary>Adds this element through an edit command.</summary>
    ElementId Paste(PasteContext ctx);
}
