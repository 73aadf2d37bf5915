using Torlalia.Core;
using Torlalia.Core.Documents;
using System.Linq;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// An immutable record of copied elements.
/// </summary>
/// <param name="Items">Copied elements.</param>
/// <param name="SkippedCount">Selected elements skipped because nothing was registered to copy them.</param>
public sealed record ClipboardSnapshot(IReadOnlyList<IClipboardItem> Items, int SkippedCount)
{
    /// <summary>An empty snapshot, for when there is nothing usable to copy.</summary>
    public static readonly ClipboardSnapshot Empty = new([], 0);

    public int Count => Items.Count;

    /// <summary>
    /// True when every selected element was skipped or nothing was selected; SkippedCount may still
    /// be above zero.
    /// </summary>
    public bool IsEmpty => Items.Count == 0;

    /// <summary>Distinct devices named by the copied items.</summary>
    public IReadOnlyList<DeviceId> LinkedDevices
    {
        get
        {
            // Two graphics of the same device give one entry, so this count can be lower than
            // LinkedGraphicCount.
            return [.. Items.Select(item => item.LinkedDeviceId)
                .Where(id => id.HasValue)
                .Select(id => id!.Value)
                .Distinct()];
        }
    }

    /// <summary>How many copied items are graphics that belong to a device.</summary>
    public int LinkedGraphicCount => Items.Count(item => item.LinkedDeviceId != null);
}
