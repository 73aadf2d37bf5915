using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// A <c>Text</c> element (§17.1) by value.
/// </summary>
/// <param name="SourceId">The source element id.</param>
/// <param name="Position">The position.</param>
/// <param name="Text">The text.</param>
/// <param name="HeightMm">The height, in millimetres.</param>
/// <param name="RotationSteps">The rotation, in 90° steps clockwise.</param>
public sealed record TextElementItem(
	ElementId SourceId, Point2D Position, string Text, double HeightMm,
	int RotationSteps) : IClipboardItem
{
	/// <summary>
	/// The paste order of texts.
	/// </summary>
	public int PasteOrder => 0;

	/// <summary>
	/// Pastes a new text at the context offset.
	/// </summary>
	/// <param name="ctx">The paste context.</param>
	/// <returns>The new text's id.</returns>
	public ElementId Paste(PasteContext ctx)
	{
		// The position is shifted by the context offset so the copy lands away from the source;
		// height, rotation and text carry over unchanged.
		AddTextCommand add = new(ctx.TargetPageId, ctx.Offset(Position), Text,
			HeightMm, RotationSteps);
		ctx.Stack.Execute(add);
		// The id is read after Execute, since the command assigns it when it runs.
		return add.ElementId;
	}
}
