using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Geometry;

namespace Torlalia.App.Editing.Clipboard;

using DeviceRedirect = Dictionary<DeviceId, DeviceId>;

/// <summary>
/// The copy/paste service of the editor.
///
/// Elements are captured through <see cref="ElementCopierRegistry"/>. The
/// clipboard belongs to the application, not to a page or a document: it
/// survives switching pages and switching projects.
///
/// <see cref="Shared"/> is that process-wide clipboard.
/// </summary>
public sealed class ClipboardService
{
    private readonly ElementCopierRegistry _copiers;

    // How many times this snapshot has been pasted. Each paste is offset by
    // grid × 2 × n, so the count is tracked per snapshot and reset on every
    // copy.
    private int _pasteCount;

    public ClipboardService(ElementCopierRegistry copiers)
    {
        _copiers = copiers;
    }

    /// <summary>The shared editor clipboard — one per process.</summary>
    public static ClipboardService Shared { get; } = new(ElementCopierRegistry.CreateDefault());

    public ClipboardSnapshot? Current { get; private set; }

    public bool CanPaste => Current is { IsEmpty: false };

    /// <summary>
    /// Capture the current selection. A non-empty capture replaces the held
    /// snapshot and restarts the paste offset; elements that cannot be
    /// captured are counted.
    /// </summary>
    public ClipboardSnapshot Copy(
        Torlalia.Engine.PageContext ctx,
        IReadOnlySet<ElementId> selection)
    {
        // Sized to the whole selection; elements not on this page are simply never matched.
        var captured = new List<IClipboardItem>(selection.Count);
        var unclipped = 0;

        // Page order, not selection-set enumeration order (which is hash
        // order), so two captures of the same selection come out identical.
        foreach (var element in ctx.Page.Elements)
        {
            if (!selection.Contains(element.Id))
                continue;

            if (_copiers.TryCapture(element, ctx, out var item))
                captured.Add(item);
            else
                unclipped++;
        }

        var snapshot = new ClipboardSnapshot(captured, unclipped);

        // An empty capture keeps the previous snapshot and its paste count, so copying an
        // uncopyable selection does not wipe the clipboard.
        if (!snapshot.IsEmpty)
        {
            Current = snapshot;
            _pasteCount = 0;
        }

        return snapshot;
    }

    /// <summary>
    /// Paste the held snapshot into <paramref name="target"/>.
    ///
    /// One undo unit for the whole paste. The returned elements are
    /// everything created, in paste order; a host puts those in the
    /// selection.
    ///
    /// <para>
    /// <paramref name="devices"/> decides what the copies are bound to.
    /// <see cref="PasteDeviceMode.SameDevices"/>, the default, keeps them on
    /// their source devices; <see cref="PasteDeviceMode.NewDevices"/> creates
    /// a new device for each and binds the copies to it.
    /// </para>
    /// </summary>
    public PasteResult Paste(
        CommandStack stack,
        Torlalia.Engine.PageContext target,
        PasteDeviceMode devices = PasteDeviceMode.SameDevices)
    {
        var snapshot = Current;
        // An empty or missing snapshot pastes nothing and leaves the paste count untouched, so the
        // next real paste still gets the first offset.
        if (snapshot is null || snapshot.IsEmpty)
            return PasteResult.Nothing;

        // Incremented before the offset is computed, so the first paste is already shifted by one
        // step and never lands exactly on the source.
        _pasteCount++;

        // With a 2.5 mm grid the first paste shifts 5 mm on both axes, the second 10 mm, the third
        // 15 mm.
        var offset = target.BaseGridMm * 2 * _pasteCount;
        var shift = new Point2D(offset, offset);

        // The new devices are planned before anything is pasted. With
        // SameDevices no plan runs.
        var plan = devices == PasteDeviceMode.NewDevices
            ? PasteDevicePlan.For(snapshot, target.Project)
            : [];

        var created = new List<ElementId>(snapshot.Count);
        var unapplied = 0;

        using (stack.BeginTransaction(
            snapshot.Count == 1 ? "Paste" : $"Paste {snapshot.Count} elements"))
        {
            // Every new device first, as one command per device, so the
            // duplicated symbols go in bound rather than being rebound a
            // moment later.
            var remap = new DeviceRedirect();
            foreach (var choice in plan)
            {
                var add = new AddDeviceCommand(choice.Tag, choice.ClassKey, choice.Slots);
                stack.Execute(add);
                // Keyed by source device; a second plan entry with the same source would overwrite
                // the earlier mapping.
                remap[choice.Source] = add.DeviceId;
            }

            var context = new PasteContext(stack, target.Project, target.Page.Id, shift, remap);

            // Items in paste order, each registered against its source id so
            // later items find what they refer to.
            foreach (var item in snapshot.Items.OrderBy(i => i.PasteOrder))
            {
                var id = item.Paste(context);
                // Registering right after each paste is what lets a later item resolve a reference
                // to an earlier one, so this must follow Paste and precede the next item.
                context.Register(item.SourceId, id);
                created.Add(id);
            }

            // Read inside the transaction, after every item has pasted, so the count covers the
            // whole paste.
            unapplied = context.UnappliedAttributeOverrides;
        }

        // The tags of the devices created for this paste.
        var newTags = new List<string>();
        // Empty in SameDevices mode, since the plan is then empty.
        newTags.AddRange(plan.Select(entry => entry.Tag));

        return new PasteResult(created, unapplied, newTags.AsReadOnly());
    }
}

/// <summary>
/// What a paste produced.
///
/// <para>
/// <see cref="NewDeviceTags"/> lists the devices created for a paste as new
/// devices, so a host can announce them.
/// </para>
/// </summary>
public readonly record struct PasteResult(
    IReadOnlyList<ElementId> Created,
    int UnappliedAttributeOverrides,
    IReadOnlyList<string> NewDeviceTags)
{
    /// <summary>
    /// Shared empty result for a paste with nothing to paste; its lists are empty, never null.
    /// </summary>
    public static readonly PasteResult Nothing = new([], 0, []);

    public int Count => Created.Count;
}
