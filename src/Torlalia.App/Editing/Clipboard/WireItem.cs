using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// A <c>Wire</c> (§17.1) by value — every vertex, so geometry round-trips
/// exactly, and both endpoint refs *as captured*, remapped through
/// <see cref="PasteContext.Remap"/> on paste.
/// </summary>
/// <param name="SourceId">The source element id.</param>
/// <param name="Vertices">
/// Every vertex from the first to the last, as captured.
/// </param>
/// <param name="Style">The stroke and dash style.</param>
/// <param name="StartRef">The start endpoint's reference, as captured.</param>
/// <param name="EndRef">The end endpoint's reference, as captured.</param>
/// <param name="WireNumber">The wire number, <see langword="null"/> for none.</param>
public sealed record WireItem(
	ElementId SourceId, IReadOnlyList<Point2D> Vertices, WireStyle Style,
	ConnectionRef? StartRef, ConnectionRef? EndRef, string? WireNumber)
	: IClipboardItem
{
	/// <summary>
	/// The paste order of wires.
	/// </summary>
	public int PasteOrder => 100;

	/// <summary>
	/// Pastes a new wire at the context offset, connections remapped through
	/// <see cref="PasteContext.Remap"/>.
	/// </summary>
	/// <param name="ctx">The paste context.</param>
	/// <returns>The new wire's id.</returns>
	public ElementId Paste(PasteContext ctx)
	{
		// Endpoint refs go through Remap so a pasted wire attaches to the pasted copies of its
		// targets rather than the originals.
		AddWireCommand add = new(ctx.TargetPageId,
			Vertices.Select(ctx.Offset), Style, ctx.Remap(StartRef), ctx.Remap(EndRef));
		// The wire must exist before its number is set, because SetWireNumberCommand targets the
		// new element id.
		ctx.Stack.Execute(add);

		/*
		 * AddWireCommand takes no wire number, so a captured number is set
		 * in the same paste.
		 */
		if (WireNumber is { } pasted)
			ctx.Stack.Execute(new SetWireNumberCommand(add.ElementId, pasted));

		// The returned id is the wire's, whether or not a number command followed.
		return add.ElementId;
	}
}
