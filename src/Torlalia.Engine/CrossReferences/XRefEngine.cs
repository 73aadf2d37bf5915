using System.Collections.Generic;
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Plc;

namespace Torlalia.Engine.CrossReferences;

/// <summary>
/// Resolves cross-references behind the seams (§13.1): given a placed symbol, the engine answers *what
/// should this reference read now* — the rendered <see cref="CrossRef"/> ("5/3.2"), the device's own
/// address ("B3"), and for a root device the I/O mirror of its slots (§8.6.8). The renderers and the
/// place-new-symbol dialogs consume this, never rendering themselves.
///
/// Everything is derived from the project in one pass and held as a single snapshot; any document
/// change discards it, exactly as <c>NetBuilder</c>'s result is. A program runs to tens of thousands
/// of symbols, so recomputing per containing symbol per render would be the difference between a
/// drawing that opens and one that hangs.
/// </summary>
public sealed class XRefEngine : IDisposable
{
    private readonly Project _project;
    private readonly DocumentChangeBus _changes;
    private Snapshot? _snapshot;

    public XRefEngine(Project project, DocumentChangeBus changes)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(changes);

        _project = project;
        _changes = changes;
        // The engine holds a subscription on the bus until disposed, so a live bus keeps this
        // engine and its snapshot reachable.
        _changes.Changed += OnDocumentChanged;
    }

    /// <summary>
    /// The rendered reference for a symbol's cross-reference field — "5/3.2". Null when the
    /// instance does not live in this project.
    /// </summary>
    public string? ReferenceFor(SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(instance);
        // A lookup on a missing id returns null rather than throwing, which is how instances
        // outside the project come back as null.
        return Current().References.GetValueOrDefault(instance.Id);
    }

    /// <summary>
    /// A root device's I/O mirror, one entry per function slot in the device's slot order — the columns
    /// of a bus-system processor block (§8.6.8). Null when the instance is not a root occurrence of a
    /// device. A spare slot appears with no reference, so the mirror reads as the processor's whole map.
    /// </summary>
    public IReadOnlyList<MirrorEntry>? MirrorFor(SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(instance);
        return Current().Mirrors.GetValueOrDefault(instance.Id);
    }

    /// <summary>
    /// A remote function instance's home — the rendered reference of the root occurrence this slot
    /// exists to realise. Used to write a mirrored output's token, so the actuator shows where its
    /// contact lives ("8/1"): the symmetric half of the processor's I/O mirror.
    ///
    /// Null for anything that is not a remote occurrence, including the instance that *is* the root.
    /// </summary>
    public string? LocationOf(SymbolInstance instance)
    {
        ArgumentNullException.ThrowIfNull(instance);
        return Current().Locations.GetValueOrDefault(instance.Id);
    }

    /// <summary>Forces a re-derivation on the next read — for callers that know a definition or table
    /// changed out from under the project, which signals nothing on the bus.</summary>
    public void Invalidate() => _snapshot = null;

    public void Dispose() => _changes.Changed -= OnDocumentChanged;

    private void OnDocumentChanged(DocumentChange change) => Invalidate();

    /// <summary>
    /// The snapshot is built lazily on the first read after a change, so a burst of changes costs
    /// one rebuild.
    /// </summary>
    private Snapshot Current() => _snapshot ??= Build();

    /// <summary>One pass over the project: every position → reference, then every root device's mirror.
    /// Page order then element order, so an instance with two coils keeps them in a stable order.</summary>
    private Snapshot Build()
    {
        var instances = new List<(Page Page, SymbolInstance Instance)>();
        // Pages are taken in number order so sibling lists, and with them which home or occupant
        // is found first, do not depend on page storage order.
        foreach (var page in _project.Pages.OrderBy(p => p.Number))
        {
            foreach (var element in page.Elements)
            {
                if (element is SymbolInstance instance)
                {
                    instances.Add((page, instance));
                }
            }
        }

        var format = _project.Settings.CrossRefFormat;

        var references = new Dictionary<ElementId, string>();
        var siblings = new Dictionary<DeviceId, List<SymbolInstance>>();

        foreach (var (page, instance) in instances)
        {
            // Every instance gets a reference here, before any mirror is built, because mirrors
            // read the references of siblings on other pages.
            references[instance.Id] = CrossRefFormat.Render(format, page, GridReference.ZoneOf(page, instance));

            if (instance.DeviceId is { } deviceId)
            {
                if (!siblings.TryGetValue(deviceId, out var list))
                {
                    // Siblings are grouped by device id in page then element order; the home and
                    // occupant searches return the first match in this order.
                    siblings[deviceId] = list = new List<SymbolInstance>();
                }

                list.Add(instance);
            }
        }

        // Pass two builds the mirrors and the home locations, which need every sibling's reference
        // from pass one.
        var locations = new Dictionary<ElementId, string>();
        var mirrors = new Dictionary<ElementId, IReadOnlyList<MirrorEntry>>();

        foreach (var (page, instance) in instances)
        {
            if (instance.DeviceId is not { } deviceId)
            {
                continue;
            }

            var device = _project.FindDevice(deviceId);
            // A device id that no longer resolves to a device is skipped, so its instances get
            // neither a mirror nor a home location.
            if (device is null || !siblings.TryGetValue(deviceId, out var occurrences))
            {
                continue;
            }

            // An instance is either a home, getting a mirror, or a remote, getting a location;
            // never both.
            if (IsHome(instance))
            {
                mirrors[instance.Id] = BuildMirror(MirroredSlots(device, instance), occurrences, references);
            }
            else if (HomeLocation(occurrences, references) is { Length: > 0 } location)
            {
                locations[instance.Id] = location;
            }
        }

        return new Snapshot(references, mirrors, locations);
    }

    /// <summary>
    /// Whether this instance lives at its device's I/O aggregation point — where its "mirrored" fields
    /// render in full and where a contact's slot mirror is drawn. For a device a contact drives, the
    /// root occurrence: the one with no function slot (or function kind none). For a bus device, the
    /// system I/O aggregator occurrence (§8.6.4).
    /// </summary>
    private bool IsHome(SymbolInstance instance)
        => PlcOverviewDefinition.IsOverview(instance.SymbolDefId)
            || InstanceFunction.KindOf(_project, instance) == FunctionSlotKind.Other;

    /// <summary>The reference of the instance at a device's I/O aggregation point — the target of a
    /// remote (mirrored) contact's own token, and of a mirrored actuator's "where from" breadcrumb. Null
    /// when there is no such instance (root not placed). The one place the two needs above agree on what
    /// "home" means, precisely because they must agree: they are two renderings of the same I/O mirror.</summary>
    private string? HomeLocation(
        List<SymbolInstance> siblings,
        Dictionary<ElementId, string> locations)
    {
        foreach (var sibling in siblings)
        {
            if (IsHome(sibling)
                && locations.TryGetValue(sibling.Id, out var location))
            {
                return location;
            }
        }

        return null;
    }

    /// <summary>
    /// The slots a root device's aggregation point mirrors, in slot order (§8.6.8, §8.6.4). For a
    /// contact: every slot but the one the root itself occupies (that one brings its own reference).
    /// For a bus device's aggregator: only the slots of its own kind.
    /// </summary>
    private static IEnumerable<FunctionSlot> MirroredSlots(Device device, SymbolInstance home)
    {
        var overview = PlcOverviewDefinition.IsOverview(home.SymbolDefId);

        // An aggregator filters by kind and excludes nothing; anything else excludes its own slot,
        // or, with no slot of its own, every slot of kind none.
        var own = home.FunctionSlotId;
        // A slot id that no longer names one of the device's slots is treated as no own slot,
        // falling back to excluding every slot of kind none.
        var ownSlot = own is null ? null : device.FindSlot(own);

        // For a 4-slot device whose root occupies slot 2, the mirror lists slots 1, 3 and 4 in the
        // device's slot order.
        return device.FunctionSlots.Where(slot => overview
            ? slot.Kind == FunctionSlotKind.PlcChannel
            : ownSlot is not null
                ? slot.Id != ownSlot.Id
                : slot.Kind != FunctionSlotKind.Other);
    }

    private static List<MirrorEntry> BuildMirror(
        IEnumerable<FunctionSlot> slots,
        List<SymbolInstance> siblings,
        Dictionary<ElementId, string> locations)
    {
        var mirror = new List<MirrorEntry>();
        foreach (var slot in slots)
        {
            mirror.Add(new MirrorEntry(slot.Label, OccupantLocation(slot, siblings, locations)));
        }

        return mirror;
    }

    private static string? OccupantLocation(
        FunctionSlot slot,
        List<SymbolInstance> siblings,
        Dictionary<ElementId, string> locations)
    {
        foreach (var sibling in siblings)
        {
            // With two siblings in one slot, the first in page then element order supplies the
            // mirror's reference.
            if (sibling.FunctionSlotId == slot.Id
                && locations.TryGetValue(sibling.Id, out var location)
                && location.Length > 0)
            {
                return location;
            }
        }

        return null;
    }

    private sealed record Snapshot(
        Dictionary<ElementId, string> References,
        Dictionary<ElementId, IReadOnlyList<MirrorEntry>> Mirrors,
        Dictionary<ElementId, string> Locations);
}
