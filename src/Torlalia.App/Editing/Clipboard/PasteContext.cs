using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// Carries a paste through the items: the command stack the commands go through, the document, the page
/// the copies land on, the offset, and the map from the source ids to the ids the copies were given —
/// so connections copied along with the shapes they join can be pointed at the new shapes rather than
/// at the originals.
/// </summary>
public sealed class PasteContext
{
	private readonly Dictionary<ElementId, ElementId> _newIds = [];
	private readonly IReadOnlyDictionary<DeviceId, DeviceId> _deviceMap;

	public PasteContext(
		CommandStack stack,
		Project project,
		PageId targetPageId,
		Point2D offsetMm,
		IReadOnlyDictionary<DeviceId, DeviceId>? deviceMap = null)
	{
		// With no map, MapDevice hands back every device unchanged, which is what pasting onto the
		// same devices needs; null never reaches the lookup.
		_deviceMap = deviceMap ?? NoDeviceMap;
		Stack = stack;
		Project = project;
		TargetPageId = targetPageId;
		OffsetMm = offsetMm;
	}

	/// <summary>
	/// The attribute overrides that were copied with an instance and could not be applied because the
	/// symbol’s variant no longer declares them. Dropping them is the right outcome; silent dropping is
	/// not, so the paste reports the count.
	/// </summary>
	public int UnappliedAttributeOverrides { get; private set; }

	public CommandStack Stack { get; }

	public Project Project { get; }

	public PageId TargetPageId { get; }

	public Point2D OffsetMm { get; }

	public Point2D Offset(Point2D at) => at + OffsetMm;

	/// <summary>
	/// A later registration for the same source replaces the earlier one, so each source maps to
	/// the last copy made of it.
	/// </summary>
	public void Register(ElementId source, ElementId created) => _newIds[source] = created;

	/// <summary>
	/// Null means the source was not pasted, or has not been pasted yet; items with a lower
	/// PasteOrder must run first for their ids to be here.
	/// </summary>
	public ElementId? Map(ElementId source) =>
		_newIds.TryGetValue(source, out var created) ? created : null;

	/// <summary>
	/// The device a pasted graphic points at: the new device when the paste makes new devices, the same
	/// device otherwise.
	/// </summary>
	public DeviceId? MapDevice(DeviceId? source) =>
		source is { } device && _deviceMap.TryGetValue(device, out var created) ? created : source;

	/// <summary>
	/// The connection with its element rewritten to the pasted copy when that was copied too, and dropped
	/// when that element was not: a reference to an element that is not in the paste would leave the
	/// connection pointing at gear nobody pasted, which is worse than disconnected.
	/// </summary>
	public ConnectionRef? Remap(ConnectionRef? reference)
	{
		// Both a missing reference and one to an element outside the paste end up as null, so the
		// caller cannot tell them apart.
		if (reference is not { } r || Map(r.ElementId) is not { } newId)
		{
			return null;
		}

		return r with { ElementId = newId };
	}

	/// <summary>
	/// Accumulates across items, so the total covers the whole paste rather than the last instance.
	/// </summary>
	public void NoteUnappliedAttributeOverrides(int count) => UnappliedAttributeOverrides += count;

	/// <summary>
	/// Shared and never written to, so one empty instance serves every context built without a map.
	/// </summary>
	private static readonly Dictionary<DeviceId, DeviceId> NoDeviceMap = [];
}
