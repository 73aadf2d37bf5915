using System.Linq;
using Torlalia.App.Documents;
using Torlalia.App.Editing.Clipboard;
using Torlalia.Core.Geometry;
using Torlalia.Engine;

namespace Torlalia.App.Editing;

/// <summary>
///     Copy, paste and duplicate over the selection.
///     <para>
///         A pure helper over the document and the clipboard, so it has no
///         window dependency and can be verified without one.
///     </para>
/// </summary>
public static class EditingActions
{
    /// <summary>True when paste would have something to do.</summary>
    public static bool CanPaste => ClipboardService.Shared.CanPaste;

    /// <summary>
    ///     Copies what is selected on the current page into the application
    ///     clipboard, so it can be pasted into this document, another page, or
    ///     another document.
    /// </summary>
    /// <returns>
    ///     A short line saying how much went, or why nothing did, for the caller to show.
    /// </returns>
    public static string Copy(AppDocument document)
    {
        // An empty selection returns before the clipboard is touched, so the previous clipboard
        // contents survive.
        if (document.Selection.Count == 0)
            return "Nothing selected to copy.";

        var ctx = new PageContext(document.Project, document.CurrentPage);
        var snapshot = ClipboardService.Shared.Copy(ctx, document.Selection);
        // The snapshot can be empty even with a selection, when no selected element could be
        // copied; the clipboard result is reported rather than the selection size.
        if (snapshot.IsEmpty)
            return "Nothing in the selection can be copied.";

        // Example: 5 selected, 2 skipped gives "Copied 3 elements. 2 could not be copied."
        var line = snapshot.Count == 1 ? "Copied 1 element." : $"Copied {snapshot.Count} elements.";
        return snapshot.SkippedCount == 0
            ? line
            : $"{line} {snapshot.SkippedCount} could not be copied.";
    }

    /// <summary>
    ///     Pastes the clipboard into the current page as one undoable step and
    ///     selects what comes in.
    /// </summary>
    /// <returns>
    ///     A short line saying what went wrong, or what page and how many devices
    ///     were added, for the caller to show.
    /// </returns>
    public static string Paste(AppDocument document, IPasteDeviceChooser? chooser = null)
    {
        var snapshot = ClipboardService.Shared.Current;
        if (snapshot is null || snapshot.IsEmpty)
            return "The clipboard is empty.";

        // Only ask when there is a real choice to make. A selection with no device
        // in it has nothing to link, and asking about a circuit would be noise.
        var mode = PasteDeviceMode.SameDevices;
        // With no linked devices the mode stays SameDevices and no dialog opens at all.
        if (snapshot.LinkedDevices.Count > 0)
        {
            var question = PasteDeviceQuestion.For(snapshot, document.Project);
            // A caller-supplied chooser replaces the dialog, which lets paste run without a
            // window.
            var answer = (chooser ?? PasteDeviceDialog.Chooser).Ask(question);
            // A null answer means the user backed out; nothing has been pasted and the selection
            // is unchanged.
            if (answer is not { } confirmed) return "Paste cancelled.";
            mode = confirmed;
        }

        var ctx = new PageContext(document.Project, document.CurrentPage);
        // The paste goes through the document's stack so it is a single undoable step.
        var outcome = ClipboardService.Shared.Paste(document.Stack, ctx, mode);
        // An empty outcome leaves the selection alone, since there is nothing new to select.
        if (outcome.Count == 0) return "Nothing was pasted.";

        // A paste is just as much an edit as anything else, and it has been done.
        // Leaving the old selection behind would invite the next move to act on
        // the page's earlier contents rather than the new ones.
        document.SetSelection(outcome.Created);

        var line = outcome.Count == 1 ? "Pasted 1 element." : $"Pasted {outcome.Count} elements.";
        // Tags of devices created in new-device mode are listed, e.g. "Pasted 4 elements. Created
        // K3, K4."
        if (outcome.NewDeviceTags.Count > 0)
            line += " Created " + string.Join(", ", outcome.NewDeviceTags) + ".";
        return outcome.UnappliedAttributeOverrides == 0
            ? line
            : $"{line} {outcome.UnappliedAttributeOverrides} attribute override(s) not carried.";
    }
}
