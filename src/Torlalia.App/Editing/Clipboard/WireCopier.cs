/*
 * Turns a Wire into a WireItem, copying its vertices into a new collection and keeping both
 * endpoint refs unchanged for WireItem to remap on paste.
 */
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// Captures a <c>Wire</c> into a <see cref="WireItem"/>.
/// </summary>
public sealed class WireCopier : IElementCopier
{
	/// <inheritdoc />
	public Type ElementType => typeof(Wire);

	/// <inheritdoc />
	public IClipboardItem Capture(ElementBase element, PageContext ctx)
	{
		// Any element that is not a Wire throws InvalidCastException here.
		Wire wire = (Wire)element;
		return new WireItem(
			SourceId: wire.Id,
			Vertices: [.. wire.Vertices],
			Style: wire.Style,
			StartRef: wire.StartRef,
			EndRef: wire.EndRef,
			WireNumber: wire.WireNumber);
	}
}
