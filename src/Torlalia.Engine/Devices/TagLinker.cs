using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Devices;

/// <summary>Joins a device graphic to the model when the user types its TAG.</summary>
/// <remarks>
/// <list type="bullet">
///  <item>a tag that matches a device becomes a join to it, on one of the slots the graphic depicts. When
///     every one of those slots is already drawn, the join goes to a spare contact added for it, and failing
///     that to one already drawn — charged once but switching twice;</item>
///  <item>a tag that matches no device, typed on a graphic whose device no other graphic shows, renames that
///     device;</item>
///  <item>any other tag that matches no device becomes a device, with the default slots of the graphic's
///     kind.</item>
/// </list>
/// <para>The engine plans, the shell commits: this returns the change and the caller records it.</para>
/// </remarks>
public sealed class TagLinker
{
    private readonly Project project;

    /// <summary>The requirement slot of the coil.</summary>
    public const string CoilSlotId = "coil";

    public TagLinker(Project project)
    {
        this.project = project;
    }

    /// <summary>Plans what setting <paramref name="typedTag"/> on <paramref name="instance"/> will do.</summary>
    /// <remarks>
    /// The TAG identifies the DEVICE — three letters and a number name a thing, not a drawing of it — so it is
    /// matched against every device of the project, not against one class.
    /// </remarks>
    public TagLinkPlan Plan(SymbolInstance instance, string typedTag)
    {
        ArgumentNullException.ThrowIfNull(instance);
        ArgumentException.ThrowIfNullOrWhiteSpace(typedTag);

        // Trimmed the way the stored TAG is, or a clean tag "2F1" would not match "2F1 ".
        string tag = typedTag.Trim();

        FunctionSlotKind kind = InstanceFunction.KindOf(this.project, instance);

        // The lookup covers every device in the project, not one class, because a tag names one
        // device.
        Device? existing = this.project.FindDeviceByTag(tag);
        if (existing is not null)
        {
            return PlanExistingDevice(instance, existing, tag, kind);
        }

        // No device carries this tag — but the graphic may already be joined to one. The join is kept and
        // the device is told to answer to the new tag.
        //
        // The rename is only taken when the device is NOT being shared: joining through the tag field is how
        // a second page joins a device that already exists.
        DeviceId? joined = instance.DeviceId;
        if (joined is { } id && this.project.FindDevice(id) is { } owner)
        {
            // Checking the coil or PLC overview first skips the scan of every placed instance; for
            // any other graphic, a device also shown elsewhere is not renamed, and the tag becomes
            // a new device instead.
            bool isolated = IsHome(instance, kind) || this.project.InstancesOf(id).All(placed => placed.Instance.Id == instance.Id);

            if (isolated)
            {
                return new TagLinkPlan(
                    instance.Id, TagLinkAction.RenameDevice, tag, owner.ClassKey, kind,
                    id, instance.FunctionSlotId, Array.Empty<FunctionSlot>(),
                    OverAllocated: false, Warning: null);
            }
        }

        return PlanNewDevice(instance, tag, kind);
    }

    /// <summary>
    /// A device already carries the tag: join to it, on one of the slots the graphic depicts. And when every
    /// one of those slots is already drawn, join to a spare contact added for it — or, failing that, to one
    /// that is already drawn in another bay, charged once but switching twice. The join is never refused.
    /// </summary>
    private TagLinkPlan PlanExistingDevice(SymbolInstance instance, Device device, string tag, FunctionSlotKind kind)
    {
        // The device's stored TAG is the one wired everywhere else.
        tag = device.Tag;

        List<FunctionSlot> ofKind = device.FunctionSlots.Where(slot => slot.Kind == kind).ToList();

        if (ofKind.Count == 0)
        {
            // The graphic depicts something the device has no slot for. A slot of that kind is added when
            // one can be; otherwise the graphic is joined without a slot.
            FunctionSlot? supplied = SlotToAdd(kind);
            if (supplied is not null)
            {
                // The default id may already be in use on this device, so it is made unique before
                // the slot is added.
                FunctionSlot added = supplied with { Id = UniqueSlotId(device, supplied.Id) };
                return new TagLinkPlan(
                    instance.Id, TagLinkAction.LinkToExisting, tag, device.ClassKey, kind,
                    device.Id, added.Id,
                    new[] { added }, OverAllocated: false, Warning: null);
            }

            return new TagLinkPlan(
                instance.Id, TagLinkAction.LinkToExisting, tag, device.ClassKey, kind,
                device.Id, SlotId: null, Array.Empty<FunctionSlot>(),
                OverAllocated: true,
                Warning: $"{tag} has no {Describe(kind)} function; the graphic is linked to the device without a slot.");
        }

        // A slot counts as free when no other instance holds it; the instance being re-tagged is
        // ignored, so re-typing its own tag keeps the slot it already had.
        FunctionSlot? free = ofKind.FirstOrDefault(slot => !IsTaken(device.Id, slot.Id, instance.Id));
        if (free is not null)
        {
            return new TagLinkPlan(
                instance.Id, TagLinkAction.LinkToExisting, tag, device.ClassKey, kind,
                device.Id, free.Id, Array.Empty<FunctionSlot>(), OverAllocated: false, Warning: null);
        }

        // Every one of the device's slots of this kind is already drawn somewhere. The device is still the
        // right one, so a further contact is added to it.
        FunctionSlot? spare = NextAuxSlot(device, kind);

        if (spare is not null)
        {
            // The id is built from the first token of the designation, which another slot may
            // already hold; a numeric suffix keeps it distinct.
            FunctionSlot auxiliary = spare with { Id = UniqueSlotId(device, spare.Id) };
            return new TagLinkPlan(
                instance.Id, TagLinkAction.LinkToExisting, tag, device.ClassKey, kind,
                device.Id, auxiliary.Id, new[] { auxiliary },
                OverAllocated: false, Warning: null);
        }

        // No further contact of this kind can be added, so the join goes to one that is drawn, and the
        // warning says so.
        FunctionSlot stacked = ofKind[^1];
        return new TagLinkPlan(
            instance.Id, TagLinkAction.LinkToExisting, tag, device.ClassKey, kind,
            device.Id, stacked.Id, Array.Empty<FunctionSlot>(),
            OverAllocated: true,
            Warning: $"{tag} has no free {Describe(kind)} — all {ofKind.Count} are already drawn; "
                + $"{stacked.Label} is now used twice.");
    }

    /// <summary>
    /// A further auxiliary contact of <paramref name="kind"/>, designated by the contact numbering at the
    /// position above the largest one the device already uses; <c>null</c> when the kind has no such
    /// numbering.
    /// </summary>
    /// <remarks>
    /// The function-slot id keeps the first token of the designation, so a second contact of the same
    /// designation is told apart by <c>UniqueSlotId</c>.
    /// </remarks>
    private static FunctionSlot? NextAuxSlot(Device device, FunctionSlotKind kind)
    {
        if (ContactDesignations.PairLabel(kind, 1) is null)
        {
            return null;
        }

        // Every slot counts toward the highest position, not only slots of this kind, so a new NO
        // contact is numbered after an existing NC one.
        int lastPosition = 0;
        foreach (FunctionSlot slot in device.FunctionSlots)
        {
            if (ContactDesignations.PositionOf(slot) is { } position)
            {
                lastPosition = Math.Max(lastPosition, position);
            }
        }

        // The null check above guarantees the kind has a numbering, so the label at the next
        // position is assumed to exist. With slots at positions 1 and 2, the new contact takes
        // position 3.
        string next = ContactDesignations.PairLabel(kind, lastPosition + 1)!;
        return new FunctionSlot(
            "aux." + ContactDesignations.Tokens(next)[0],
            next,
            kind,
            Max: 1);
    }

    /// <summary>No existing device carries the tag: give the graphic a device to become part of.</summary>
    private TagLinkPlan PlanNewDevice(SymbolInstance instance, string tag, FunctionSlotKind kind)
    {
        IReadOnlyList<FunctionSlot> slots = DefaultSlotsFor(kind);

        // Every list from the defaults holds a slot of the requested kind except the fallback
        // branch, whose slot is Other; the second lookup covers that case.
        FunctionSlot? matching = slots.FirstOrDefault(slot => slot.Kind == kind) ?? slots.FirstOrDefault();

        return new TagLinkPlan(
            instance.Id, TagLinkAction.CreateDevice, tag, ClassKeyFor(instance, tag), kind,
            DeviceId: null, matching?.Id, slots,
            OverAllocated: false, Warning: null);
    }

    /// <summary>
    /// The class the tag belongs to: the class whose PREFIX leads the tag. When several prefixes fit, the
    /// longest wins. No match falls back to the symbol's own default class, and only then to the tag's
    /// leading letters.
    /// </summary>
    private string ClassKeyFor(SymbolInstance instance, string tag)
    {
        // A plain loop: the longest prefix wins, and of two equally long ones the first in the list.
        DeviceClass? chosen = null;
        foreach (DeviceClass candidate in project.Settings.DeviceClasses)
        {
            // The comparison is strict, so of two equally long prefixes the first in the settings
            // list is kept.
            if (IsPrefixOf(candidate.Prefix, tag) && (chosen is null || candidate.Prefix.Length > chosen.Prefix.Length))
            {
                chosen = candidate;
            }
        }

        if (chosen is not null)
        {
            return chosen.Key;
        }

        // A symbol that already depicts a device carries its class on its DEFINITION.
        // Generic symbols carry no class and fall through to the tag.
        SymbolDefinition? symbol = InstanceFunction.DefinitionOf(this.project, instance);
        if (!string.IsNullOrEmpty(symbol?.DefaultClassKey))
        {
            return symbol!.DefaultClassKey!;
        }

        // This is the last resort: the tag's leading letters, "KM12" giving "KM". A tag starting
        // with a digit gives an empty key.
        return new string(tag.TakeWhile(char.IsLetter).ToArray());
    }

    /// <summary>
    /// <paramref name="prefix"/> is a non-empty, case-insensitive leading segment of <paramref name="tag"/>,
    /// and the rest of the tag is all digits. A class is the device's LETTERS — a suffix past a digit is a
    /// different designator: <c>P1M9</c>'s <c>M</c> is not its motor.
    /// </summary>
    private static bool IsPrefixOf(string prefix, string tag)
    {
        return prefix.Length > 0
            && tag.Length > prefix.Length
            && tag.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            && !tag.AsSpan(prefix.Length).ContainsAnyExceptInRange('0', '9');
    }

    /// <summary>Whether <paramref name="deviceId"/> already gives <paramref name="slotId"/> to another instance.</summary>
    private bool IsTaken(DeviceId deviceId, string slotId, ElementId ignore)
    {
        return this.project.InstancesOf(deviceId).Any(placed =>
            placed.Instance.Id != ignore && placed.Instance.FunctionSlotId == slotId);
    }

    /// <summary>Coils and PLC overviews: their device is renamed even when other graphics show it.</summary>
    private static bool IsHome(SymbolInstance instance, FunctionSlotKind kind)
    {
        return kind == FunctionSlotKind.Coil || Plc.PlcOverviewDefinition.IsOverview(instance.SymbolDefId);
    }

    /// <summary>The default slot of a kind, to give an existing device that has none of it; <c>null</c> for
    /// PLC channels and other functions.</summary>
    private static FunctionSlot? SlotToAdd(FunctionSlotKind kind)
    {
        // PLC channels and Other are excluded; a kind whose defaults list no slot of its own kind
        // (a PLC rack, a resource) has none to add either.
        return kind is FunctionSlotKind.PlcChannel or FunctionSlotKind.Other
            ? null
            : DefaultSlotsFor(kind).FirstOrDefault(slot => slot.Kind == kind);
    }

    /// <summary>A slot id the device does not use yet.</summary>
    private static string UniqueSlotId(Device device, string baseId)
    {
        if (device.FindSlot(baseId) is null)
        {
            return baseId;
        }

        // Suffixes start at 2, so the base id stands as the first: "aux.13", then "aux.13.2", then
        // "aux.13.3".
        int number = 2;
        while (device.FindSlot($"{baseId}.{number}") is not null)
        {
            number++;
        }

        return $"{baseId}.{number}";
    }

    /// <summary>The slots a device of kind <paramref name="kind"/> is MADE of — the default.</summary>
    /// <remarks>
    /// These are the defaults only: a real catalogue supplies its own, per manufacturer and model.
    /// </remarks>
    public static IReadOnlyList<FunctionSlot> DefaultSlotsFor(FunctionSlotKind kind)
    {
        return kind switch
        {
            FunctionSlotKind.Coil => new[]
            {
                new FunctionSlot(CoilSlotId, ContactDesignations.DefaultPairLabel(FunctionSlotKind.Coil), FunctionSlotKind.Coil, 1, "", ""),
                new FunctionSlot("aux.13", ContactDesignations.DefaultPairLabel(FunctionSlotKind.AuxNO), FunctionSlotKind.AuxNO, 1, "", ""),
                new FunctionSlot("aux.21", ContactDesignations.DefaultPairLabel(FunctionSlotKind.AuxNC), FunctionSlotKind.AuxNC, 1, "", ""),
            },
            FunctionSlotKind.MainContacts => new[]
            {
                new FunctionSlot("main", "1-2/3-4/5-6", FunctionSlotKind.MainContacts, 1, "", ""),
            },
            FunctionSlotKind.AuxNO => new[]
            {
                new FunctionSlot("aux.13", ContactDesignations.DefaultPairLabel(FunctionSlotKind.AuxNO), FunctionSlotKind.AuxNO, 1, "", ""),
            },
            FunctionSlotKind.AuxNC => new[]
            {
                new FunctionSlot("aux.21", ContactDesignations.DefaultPairLabel(FunctionSlotKind.AuxNC), FunctionSlotKind.AuxNC, 1, "", ""),
            },
            FunctionSlotKind.Changeover => new[]
            {
                new FunctionSlot("aux.11", ContactDesignations.DefaultPairLabel(FunctionSlotKind.Changeover), FunctionSlotKind.Changeover, 1, "", ""),
            },
            FunctionSlotKind.OverloadTrip => new[]
            {
                new FunctionSlot("trip.95", ContactDesignations.DefaultPairLabel(FunctionSlotKind.OverloadTrip), FunctionSlotKind.OverloadTrip, 1, "", ""),
            },
            FunctionSlotKind.PlcChannel => new[]
            {
                new FunctionSlot("channel", "I/O", FunctionSlotKind.PlcChannel, 1, "", ""),
            },
            _ => new[]
            {
                new FunctionSlot("part", "1-2", FunctionSlotKind.Other, 1, "", ""),
            },
        };
    }

    public static string Describe(FunctionSlotKind kind)
    {
        return kind switch
        {
            FunctionSlotKind.Coil => CoilSlotId,
            FunctionSlotKind.MainContacts => "main contact",
            FunctionSlotKind.AuxNO => "NO auxiliary contact",
            FunctionSlotKind.AuxNC => "NC auxiliary contact",
            FunctionSlotKind.Changeover => "changeover contact",
            FunctionSlotKind.OverloadTrip => "overload trip contact",
            FunctionSlotKind.PlcChannel => "PLC channel",
            _ => "matching function",
        };
    }
}

/// <summary>What setting a TAG on a graphic will do, computed before it is written.</summary>
/// <param name="ElementId">The graphic the tag was typed on.</param>
/// <param name="Action">Whether the graphic links to an existing device, a device is created, or the graphic's device is renamed.</param>
/// <param name="Tag">The TAG written onto the instance.</param>
/// <param name="ClassKey">The device class of the device.</param>
/// <param name="Kind">The kind of function the graphic depicts.</param>
/// <param name="DeviceId">The device linked or renamed; <c>null</c> when a device is created.</param>
/// <param name="SlotId">
/// The slot the graphic depicts on that device, <c>null</c> when none could be decided — a contact the device
/// has no slot for.
/// </param>
/// <param name="NewDeviceSlots">Slots to give the device: those of a new device, or a contact added to an existing one.</param>
/// <param name="OverAllocated">
/// <c>true</c> when the graphic is linked to a slot that is already drawn, or to no slot at all.
/// </param>
/// <param name="Warning">A quiet statement of what was decided, or <c>null</c> when there was nothing to say.</param>
public sealed record TagLinkPlan(
    ElementId ElementId,
    TagLinkAction Action,
    string Tag,
    string ClassKey,
    FunctionSlotKind Kind,
    DeviceId? DeviceId,
    string? SlotId,
    IReadOnlyList<FunctionSlot> NewDeviceSlots,
    bool OverAllocated,
    string? Warning);
