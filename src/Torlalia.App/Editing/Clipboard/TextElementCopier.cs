/*
 * Turns a text element into a clipboard item holding its id, position, text, height and rotation
 * steps; the cast expects a TextElement.
 */
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Clipboard;

public sealed class TextElementCopier : IElementCopier
{
	public Type ElementType => typeof(TextElement);

	public IClipboardItem Capture(ElementBase element, PageContext ctx)
	{
		var text = (TextElement)element;
		return new TextElementItem(text.Id, text.Position, text.Text, text.HeightMm, text.RotationSteps);
	}
}
