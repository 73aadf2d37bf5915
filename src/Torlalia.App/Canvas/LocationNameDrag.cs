namespace Torlalia.App.Canvas;

/// <summary>
/// The name of a location outline the author can grab and carry. Grabbing it takes it
/// away from the outline's own
/// <see cref="Torlalia.Core.Documents.LocationOutline.NameOffset"/> and from the project-wide
/// offset, exactly as dragging a symbol's designator detaches it from both (ADR
/// 0035).
/// </summary>
public readonly record struct LocationNameGrip (
	Torlalia.Core.ElementId OutlineId,
	Torlalia.Rendering.ElementRenderers.AttributeText Text,
	Torlalia.Core.Geometry.Rect2D Box);

/// <summary>
/// The rules of a location outline's name drag, held apart from the WPF surface they
/// drive — the same shape as <see cref="ConduitDrag"/> and <see cref="LabelDrag"/>, so the
/// rules can be tested by driving them.
/// </summary>
/// <remarks>
/// Geometry never lives here. Where a name sits is exactly where
/// <see cref="Torlalia.Rendering.ElementRenderers.LocationOutlineRenderer.NameAnchorOf"/>
/// computes it for drawing — so the grip is hit against the same spot it is drawn, not a
/// recomputation of it. Snapping and the edit tolerance are shared with
/// <see cref="LabelDrag"/> (<c>LabelDrag.SnapMm</c>, <c>LabelDrag.BoxOf</c>) rather than
/// copied, so the two direct-manipulation surfaces that both move a designator cannot
/// drift apart on how far a drag snaps or how long a text's grabbable span is.
/// </remarks>
public static class LocationNameDrag
{
	/// <summary>
	/// The attribute key a location outline's name is drawn under, and the key its
	/// absolute <see cref="Torlalia.Core.Documents.LocationOutline.NameOffset"/> belongs to.
	/// </summary>
	public const string Key = "LocationName";

	/// <summary>
	/// The grip for a location outline's name — its position, and the same grabbable box
	/// <see cref="LabelDrag.BoxOf"/> measures any designator. <see langword="null"/> for an
	/// outline that has no name at all (<see cref="Torlalia.Core.Documents.LocationOutline.Name"/>
	/// empty) — there is nothing to grab, and the same rule
	/// <see cref="Torlalia.Rendering.ElementRenderers.LocationOutlineRenderer"/> uses to draw
	/// nothing.
	/// </summary>
	public static LocationNameGrip? On (Torlalia.Core.Documents.LocationOutline outline)
	{
		System.ArgumentNullException.ThrowIfNull(outline);

		// An empty name returns before any text is built, so the grip never has a zero-length box
		// to hit.
		if (outline.Name.Length == 0)
		{
			return null;
		}

		// The text is built the same way for every outline. It uses a fixed 3.5 mm height and a
		// Start anchor, so the box extends right from the name anchor, as LabelDrag.BoxOf measures
		// start-anchored text.
		var text = new Torlalia.Rendering.ElementRenderers.AttributeText(
			Key,
			Torlalia.Rendering.ElementRenderers.LocationOutlineRenderer.NameAnchorOf(outline),
			Torlalia.Core.Symbols.TextAnchor.LeftBaseline,
			Torlalia.Rendering.ElementRenderers.LocationOutlineRenderer.NameHeightMm,
			outline.Name);

		// The box is measured by LabelDrag.BoxOf rather than here, so a location name and a symbol
		// designator of the same text and height are grabbable over the same span.
		return new LocationNameGrip(outline.Id, text, LabelDrag.BoxOf(text));
	}

	/// <summary>
	/// The absolute offset a name's drag would commit for the outline's current
	/// <see cref="Torlalia.Core.Documents.LocationOutline.NameOffset"/> plus the drag — or
	/// <see langword="null"/> when that value comes back to within
	/// <see cref="LabelDrag.ZeroToleranceMm"/> of zero on both axes, which is recorded as
	/// the absence of the per-outline offset rather than a stored zero, exactly as ADR 0032
	/// took moving a per-instance designator back to where it was. The outline is not
	/// modified — the caller commits this value, through an edit or an undoable command.
	/// </summary>
	public static Torlalia.Core.Geometry.Point2D? OffsetAfter (Torlalia.Core.Documents.LocationOutline outline, Torlalia.Core.Geometry.Point2D snappedDelta)
	{
		System.ArgumentNullException.ThrowIfNull(outline);

		// An outline with no name offset counts as zero, so the first drag stores the delta as the
		// absolute offset.
		var current = outline.NameOffset ?? default;
		var after = current + snappedDelta;

		// Both axes must fall strictly inside the tolerance. A drag that returns only one axis
		// still stores an offset.
		return System.Math.Abs(after.X) < LabelDrag.ZeroToleranceMm
			&& System.Math.Abs(after.Y) < LabelDrag.ZeroToleranceMm
				? null
				: after;
	}
}
