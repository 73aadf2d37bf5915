using Torlalia.Core.Documents;
using System.Linq;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>What the question asks: how many linked graphics, and which new tags they would carry.</summary>
/// <param name="Graphics">How many copied graphics carry a device.</param>
/// <param name="SourceTags">The tag each one carried in the source document, in order.</param>
/// <param name="NewTags">The tag each one would carry once device is applied.</param>
public readonly record struct PasteDeviceQuestion(int Graphics, IReadOnlyList<string> SourceTags, IReadOnlyList<string> NewTags)
{
    /// <summary>The question for <paramref name="snapshot"/> pasted into <paramref name="project"/>.</summary>
    public static PasteDeviceQuestion For(ClipboardSnapshot snapshot, Project project)
    {
        IReadOnlyList<NewDeviceForPaste> plan = PasteDevicePlan.For(snapshot, project);
        // Counted per graphic, not per device, so it can exceed the number of tags listed when
        // graphics share a device.
        int graphics = snapshot.LinkedGraphicCount;
        // Source and new tags are taken from the same plan in one order, so index i of each list
        // describes the same device.
        IReadOnlyList<string> sources = [.. plan.Select(entry => entry.SourceTag)];
        IReadOnlyList<string> targets = [.. plan.Select(entry => entry.Tag)];
        return new PasteDeviceQuestion(graphics, sources, targets);
    }
}
