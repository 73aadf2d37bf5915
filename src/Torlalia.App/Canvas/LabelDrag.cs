namespace Torlalia.App.Canvas;

/// <summary>
/// A designator the author can grab and carry — the first direct manipulation surface in
/// the application after its ADR 0032.
/// </summary>
public readonly record struct LabelGrip(Torlalia.Core.ElementId InstanceId, Torlalia.Rendering.ElementRenderers.AttributeText Text, Torlalia.Core.Geometry.Rect2D Box)
{
	/// <summary>
	/// The attribute key whose placement input this grip writes — taken from the text, never
	/// asked separately, so the two cannot drift apart.
	/// </summary>
	public string Key => Text.Key;
}

/// <summary>
/// The rules of label manipulation, held apart from the WPF surface they drive — the same
/// shape as <see cref="ConduitDrag"/>, so the rules can be tested by driving them.
/// </summary>
///
/// <remarks>
/// Geometry never lives here. Where a designator sits is exactly where
/// <see cref="Torlalia.Rendering.ElementRenderers.AttributeTextLayout"/> draws it, so a grip is
/// read from a text it renders rather than recomputing that placement — and the measure the
/// grip is hit against, <see cref="BoxOf"/>, is what <c>AttributeTextLayout.BoxOf</c> used,
/// so the measure the grip is hit against always agrees with what is drawn.
/// </remarks>
public static class LabelDrag
{
	/// <summary>
	/// The same snap grid the other manipulations use, so a dragged label lands on clean
	/// offsets.
	/// </summary>
	public const double SnapMm = 0.25;

	/// <summary>
	/// How close a dragged offset must come back to zero before it is recorded as zero —
	/// dragging a label back to where it was must store the same thing as never having
	/// moved it.
	/// </summary>
	public const double ZeroToleranceMm = 0.125;

	// A designator reports no per-glyph advance, so the grabbable span is estimated from
	// the font's honest average advance — the figure ADR 0024's text honesty already names
	// as what a renderer that cannot measure substitutes. The factors are the renderer's
	// own, because the measure must agree with the drawing rather than with a second
	// guess.
	private const double HalfAdvanceFactor  = 0.4;
	/// <summary>
	/// A quarter of the text height below the baseline is added to the grabbable box, so a box for
	/// a 2.5 mm text is 3.125 mm tall.
	/// </summary>
	private const double DescenderFactor    = 0.25;
	/// <summary>
	/// This floor keeps an empty designator grabbable. With no characters the box is still 0.2 mm
	/// wide, not zero-wide and impossible to hit.
	/// </summary>
	private const double MinHalfWidthMm     = 0.1;

	/// <summary>The render context a symbol's attribute text is laid out against.</summary>
	public static Torlalia.Rendering.RenderContext ContextFor (Documents.AppDocument document)
	{
		System.ArgumentNullException.ThrowIfNull(document);

		// Cross-references are carried into the context because designator text can depend on
		// them. A context without them could lay out different strings, and therefore different
		// boxes, from what is drawn.
		return new Torlalia.Rendering.RenderContext(document.Project, document.CurrentPage) { CrossReferences = document.CrossReferences };
	}

	/// <summary>
	/// The grips of every drawn attribute designator on a symbol instance, resolved
	/// bottom-to-top.
	/// </summary>
	public static System.Collections.Generic.IReadOnlyList<LabelGrip> GripsOn (
		Documents.AppDocument document,
		Torlalia.Core.Documents.SymbolInstance instance)
	{
		System.ArgumentNullException.ThrowIfNull(document);
		System.ArgumentNullException.ThrowIfNull(instance);

		var context = ContextFor(document);

		var symbol = context.ResolveSymbol(instance.SymbolDefId);
		// A symbol whose definition does not resolve has no layout to read, so it offers no grips
		// rather than failing the hit test.
		if (symbol is null)
		{
			return [ ];
		}

		// Grips keep the layout's order. That order is what At relies on when it walks backwards
		// to find the topmost grip.
		return [.. System.Linq.Enumerable.Select(
			Torlalia.Rendering.ElementRenderers.AttributeTextLayout.For(instance, symbol, context),
			text => new LabelGrip(instance.Id, text, BoxOf(text)))];
	}

	/// <summary>
	/// The topmost grip under a point, or <see langword="null"/>. Topmost because a
	/// designator drawn on top is the one an author means at that point.
	/// </summary>
	public static LabelGrip? At (
		System.Collections.Generic.IReadOnlyList<LabelGrip> grips,
		Torlalia.Core.Geometry.Point2D atMm,
		double toleranceMm)
	{
		System.ArgumentNullException.ThrowIfNull(grips);

		// The walk runs from the end because later grips are drawn above earlier ones. Where boxes
		// overlap, the last one containing the point wins.
		for (var index = grips.Count - 1; index >= 0; index--)
		{
			// The box is grown by the tolerance on every side, so a pointer just off the text
			// still counts as a hit.
			if (grips[index].Box.Inflate(toleranceMm).Contains(atMm))
			{
				return grips[index];
			}
		}

		return null;
	}

	/// <summary>
	/// The horizontal span a designator is grabbable over — its honest average-advance
	/// estimate, exactly what <c>AttributeTextLayout</c> measured — and its vertical
	/// extent: the ascender to the descender line the renderer's own alignment, and
	/// <c>AttributeTextLayout.BoxOf</c>, already share.
	/// </summary>
	public static Torlalia.Core.Geometry.Rect2D BoxOf (Torlalia.Rendering.ElementRenderers.AttributeText text)
	{
		// The full half-width, not half — the span is the thing grabbed over, and grabbing
		// it only where the text happens to be ink would make a centred designator
		// unmovable from everywhere but its middle.
		var halfWidth = System.Math.Max(text.HeightMm * HalfAdvanceFactor * text.Text.Length, MinHalfWidthMm);
		// For "K1" at 2.5 mm height, the half-width is 2.5 × 0.4 × 2 = 2.0 and the full span is
		// 4.0 mm.
		var fullWidth = halfWidth * 2;

		// Start-anchored text extends right from the anchor, end-anchored text extends left, and
		// any other anchor is centred on it.
		var left = text.Anchor switch
		{
			Torlalia.Core.Symbols.TextAnchor.LeftBaseline or Torlalia.Core.Symbols.TextAnchor.TopLeft
				or Torlalia.Core.Symbols.TextAnchor.MiddleLeft or Torlalia.Core.Symbols.TextAnchor.BottomLeft => text.At.X,
			Torlalia.Core.Symbols.TextAnchor.RightBaseline or Torlalia.Core.Symbols.TextAnchor.MiddleRight => text.At.X - fullWidth,
			_ => text.At.X - halfWidth
		};

		// Top-anchored text hangs down from the anchor, and Middle-anchored text is centred on it.
		// Every other anchor sits on a baseline at the anchor, so its box starts one text height
		// above it.
		var top = text.Anchor switch
		{
			Torlalia.Core.Symbols.TextAnchor.TopLeft or Torlalia.Core.Symbols.TextAnchor.TopCentre => text.At.Y,
			Torlalia.Core.Symbols.TextAnchor.MiddleLeft or Torlalia.Core.Symbols.TextAnchor.MiddleRight => text.At.Y - text.HeightMm / 2,
			_ => text.At.Y - text.HeightMm
		};

		return new Torlalia.Core.Geometry.Rect2D(left, top, fullWidth, text.HeightMm * (1 + DescenderFactor));
	}

	/// <summary>Snaps a raw delta to the grid.</summary>
	public static Torlalia.Core.Geometry.Point2D Snap (Torlalia.Core.Geometry.Point2D deltaMm) => deltaMm.SnappedTo(SnapMm);

	/// <summary>
	/// Where the designator's box would be if the drag were committed now. Measured from
	/// the layout's own position, so the preview cannot drift from what committing draws.
	/// </summary>
	public static Torlalia.Core.Geometry.Rect2D PreviewBox (
		Documents.AppDocument document,
		LabelGrip grip,
		Torlalia.Core.Geometry.Point2D snappedDelta)
	{
		// The document is taken so the no-live-document behaviour is pinned here too, as on
		// ConduitDrag — but the box does not depend on it: the designator's position is the
		// layout's own, already resolved from the model, and a drag moves it relative to
		// that, whatever the document holds today.
		System.ArgumentNullException.ThrowIfNull(document);

		// The snapped delta is the total since the grab, added to the grip's captured position.
		// The preview therefore always measures from where the drag began.
		var text = grip.Text with { At = grip.Text.At + snappedDelta };

		return BoxOf(text);
	}

	/// <summary>
	/// The value the drag commits into the instance's
	/// offset for its key — the offset that was there plus the drag — or
	/// <see langword="null"/> when that value is back at zero, which is recorded as the
	/// key's absence rather than as a stored zero. The instance is not modified; the
	/// caller commits this value, through an edit or an undoable command.
	/// </summary>
	public static Torlalia.Core.Geometry.Point2D? OffsetAfter (
		Torlalia.Core.Documents.SymbolInstance instance,
		string key,
		Torlalia.Core.Geometry.Point2D snappedDelta)
	{
		System.ArgumentNullException.ThrowIfNull(instance);

		// An instance with no stored offset for the key counts as zero, so the first drag stores
		// the delta itself.
		var after = (instance.AttributeOffsets.TryGetValue(key, out var existing) ? existing : default) + snappedDelta;

		// The tolerance is half a snap step, and the comparison is strict. When offsets stay on
		// the 0.25 mm grid, only an exact return to zero on both axes records an absence. A value
		// of 0.125 on either axis is stored.
		return System.Math.Abs(after.X) < ZeroToleranceMm && System.Math.Abs(after.Y) < ZeroToleranceMm
			? null
			: after;
	}
}
