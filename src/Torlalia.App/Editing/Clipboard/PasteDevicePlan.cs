using System.Globalization;
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.Devices;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// One device a paste would create: the device it was copied from, the tag it had there, the tag it will
/// have as a new device, the class, and the slots. Everything except <see cref="Tag"/> is a copy.
/// </summary>
public readonly record struct NewDeviceForPaste(
	DeviceId Source,
	string SourceTag,
	string Tag,
	string ClassKey,
	IReadOnlyList<FunctionSlot> Slots);

/// <summary>
/// The mapping paste gives the copies when the destination says to detach them from their devices: each
/// linked device renamed into the tag sequence and copied, with the tag worked out here so the question
/// asked before anything is pasted can show exactly what it would create. Ids are fresh too, but those are
/// only known at paste time.
/// </summary>
public static class PasteDevicePlan
{
	public static IReadOnlyList<NewDeviceForPaste> For(ClipboardSnapshot snapshot, Project project)
	{
		ArgumentNullException.ThrowIfNull(snapshot);
		ArgumentNullException.ThrowIfNull(project);

		var allocator = new TagAllocator(project);
		// Prefixes that differ only in case share one counter.
		var numbers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		var result = new List<NewDeviceForPaste>();
		foreach (var id in snapshot.LinkedDevices)
		{
			// Devices no longer in the project are skipped, so the plan can be shorter than the
			// linked list, or empty.
			if (project.FindDevice(id) is not { } device)
			{
				continue;
			}

			var prefix = allocator.PrefixFor(device.ClassKey);
			// The highest existing number is read once per prefix, then counted up here, so two
			// devices of one class get consecutive tags: with a highest of 4, the tags end in 5
			// and 6.
			if (!numbers.TryGetValue(prefix, out var number))
			{
				number = allocator.HighestNumber(prefix);
			}

			number++;
			numbers[prefix] = number;
			result.Add(new(id, device.Tag, prefix + number.ToString(CultureInfo.InvariantCulture), device.ClassKey, [.. device.FunctionSlots]));
		}

		return result;
	}
}
