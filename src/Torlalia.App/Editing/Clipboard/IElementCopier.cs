using Torlalia.App.Documents;
using Torlalia.Core.Commands;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// Captures one element type for the copy/paste buffer — it knows nothing about <b>where</b> its element
/// goes, only what of it survives the trip.
/// </summary>
public interface IElementCopier
{
    /// <summary>
    /// The type this copier captures; the clipboard routes elements to copiers by it.
    /// </summary>
    System.Type ElementType { get; }

    /// <summary>
    /// <paramref name="ctx"/> is the page the element is captured <b>against</b>; a copier that does
    /// not need it ignores it.
    /// </summary>
    IClipboardItem Capture(Core.Documents.ElementBase element, Engine.PageContext ctx);
}
