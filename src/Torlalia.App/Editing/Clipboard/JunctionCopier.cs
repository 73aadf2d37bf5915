/*
 * Captures a junction for the clipboard as only its source id and position.
 */
using Torlalia.Core.Documents;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>Copies a junction as its position.</summary>
public sealed class JunctionCopier : IElementCopier
{
    public Type ElementType => typeof(Junction);

    public IClipboardItem Capture(ElementBase element, PageContext ctx)
    {
        // The registry looks copiers up by exact runtime type, so on that path this cast holds.
        Junction junction = (Junction)element;
        return new JunctionItem(junction.Id, junction.Position);
    }
}
