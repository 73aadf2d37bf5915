using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Plc;

/// <summary>
/// Configures a programmable controller: builds its I/O channel slots from a module
/// list, or re-reads an existing device and numbers the same channels afresh under the
/// project's current address patterns.
/// </summary>
/// <remarks>
/// The configurator never mutates the project: it returns a plan for the caller to put
/// into effect.
/// </remarks>
public sealed class PlcConfigurator
{
    /// <summary>
    /// The most channels one module may declare. A module asking for more is refused, so a
    /// stray digit in a count field cannot build an enormous channel list.
    /// </summary>
    public const int MaxChannelsPerModule = 1024;

    private readonly Project project;

    /// <summary>Creates a configurator that reads address patterns from <paramref name="project"/>.</summary>
    public PlcConfigurator(Project project)
    {
        this.project = project;
    }

    /// <summary>
    /// Plans a new PLC carrying the I/O its module list asks for.
    /// </summary>
    /// <remarks>
    /// The tag is trimmed but not otherwise validated: a duplicate is permitted and reported
    /// as a warning.
    /// </remarks>
    public PlcCreatePlan PlanCreate(string tag, string classKey, IReadOnlyList<PlcModuleSpec> modules)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tag);
        ArgumentNullException.ThrowIfNull(classKey);
        ArgumentNullException.ThrowIfNull(modules);
        tag = tag.Trim();

        // Passing no existing slots means only ids repeated within this module list are refused.
        ChannelSet channels = BuildChannels(modules, existingSlots: []);
        // A refusal discards any channels that were built, so the plan never carries a partial
        // list.
        if (channels.Refusal is not null)
        {
            return new PlcCreatePlan(tag, classKey, [], [], channels.Refusal);
        }

        // Copied into a new list so the tag warning can be added without changing the channel
        // set's own warnings.
        List<string> warnings = [.. channels.Warnings];
        // A duplicate tag is only warned about, never refused, so this lookup runs only after the
        // channels have passed.
        Device? duplicate = project.FindDeviceByTag(tag);
        if (duplicate is not null)
        {
            warnings.Add($"A device already carries the tag {duplicate.Tag}; duplicate tags are permitted but flagged.");
        }

        return new PlcCreatePlan(tag, classKey, channels.Slots, warnings, Refusal: null);
    }

    /// <summary>
    /// Plans appending more channels to an existing device. Existing channels are left as
    /// they are; a new channel whose id already exists on the device is refused.
    /// </summary>
    public PlcExtendPlan PlanExtend(Device device, IReadOnlyList<PlcModuleSpec> modules)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(modules);

        // The device's current slots seed the used-id set, so a new channel cannot reuse an id
        // already on the device.
        ChannelSet channels = BuildChannels(modules, device.FunctionSlots);
        // Warnings are dropped together with the slots when refused, so a refused plan carries
        // only its refusal.
        return channels.Refusal is null
            ? new PlcExtendPlan(device.Id, channels.Slots, channels.Warnings, null)
            : new PlcExtendPlan(device.Id, [], [], channels.Refusal);
    }

    /// <summary>
    /// Plans re-numbering every existing channel under the project's current address
    /// patterns: each channel's rack slot and channel number are read out of its id, and
    /// the address pattern for its kind is applied to them.
    /// </summary>
    /// <remarks>
    /// A channel of a kind is numbered from that kind's entry in
    /// <paramref name="startNumbers"/> (0 when absent), plus its position among the
    /// device's channels of that kind times the pattern's number step.
    ///
    /// A channel whose id does not follow the convention, or whose kind has no pattern in
    /// the project, is reported in <see cref="PlcReapplyPlan.Skipped"/> with a reason the
    /// controller surfaces.
    /// </remarks>
    public PlcReapplyPlan PlanReapply(
        Device device,
        IReadOnlyDictionary<string, int>? startNumbers = null)
    {
        ArgumentNullException.ThrowIfNull(device);

        // The first number for each kind of channel, seeded from startNumbers.
        Dictionary<string, int> startByKind = new(StringComparer.OrdinalIgnoreCase);
        // Kinds absent from startNumbers start at 0, because GetValueOrDefault falls back to the
        // int default.
        if (startNumbers is not null)
        {
            foreach ((string kind, int start) in startNumbers)
            {
                // Keys that differ only in case collapse to one entry, and the later value wins.
                startByKind[kind] = start;
            }
        }

        List<PlcAddressChange> addressChanges = [];
        List<PlcSlotUpdate> slotUpdates = [];
        List<PlcSkippedChannel> skipped = [];
        List<(string Id, string Label)> renumbered = [];
        // Positions are counted per kind, ignoring case, across the device's slot order. Skipped
        // channels still take a position, so later channels of that kind keep their spacing.
        Dictionary<string, int> positionInKind = new(StringComparer.OrdinalIgnoreCase);

        foreach (FunctionSlot slot in device.FunctionSlots)
        {
            // A skipped or kindless slot keeps its current label for the duplicate check below.
            string label = slot.Label;

            // Kinds are matched by their pattern key.
            if (!string.IsNullOrWhiteSpace(slot.PlcKind))
            {
                PlcAddressPattern? pattern = project.Settings.FindPlcAddressPattern(slot.PlcKind);
                int position = positionInKind.GetValueOrDefault(slot.PlcKind);
                positionInKind[slot.PlcKind] = position + 1;
                int start = startByKind.GetValueOrDefault(slot.PlcKind);
                // With no pattern the step falls back to 1. For example, start 100, step 8 and the
                // third channel of a kind (position 2) give 100 + 2 × 8 = 116.
                int number = start + (position * (pattern?.NumberStep ?? 1));

                PlcAddressChange? change = Reapply(slot, pattern, number);
                if (change is null)
                {
                    // The reason is worked out again from the slot, so it matches whichever check
                    // in Reapply returned null.
                    skipped.Add(new PlcSkippedChannel(slot.Id, SkipReason(slot)));
                }
                else
                {
                    addressChanges.Add(change);
                    label = change.NewLabel;
                    // Every reapplied channel is listed as an address change, but only a label
                    // that actually differs becomes a slot update.
                    if (change.Changed)
                    {
                        slotUpdates.Add(new PlcSlotUpdate(slot.Id, change.NewLabel, slot.Description));
                    }
                }
            }

            // Only PLC channel slots take part in the duplicate check, even when another slot kind
            // carries a PlcKind.
            if (slot.Kind == FunctionSlotKind.PlcChannel)
            {
                renumbered.Add((slot.Id, label));
            }
        }

        return new PlcReapplyPlan(
            device.Id,
            addressChanges,
            slotUpdates,
            skipped,
            DuplicateAddressWarnings(renumbered));
    }

    /// <summary>
    /// Re-derives one channel's address under <paramref name="pattern"/> at the stated
    /// <paramref name="number"/>, reading the rack slot and channel number out of the
    /// channel's id. Null when the id does not say which slot and channel the channel
    /// belongs to, or the channel has no pattern to be renumbered under.
    /// </summary>
    private static PlcAddressChange? Reapply(FunctionSlot slot, PlcAddressPattern? pattern, int number)
    {
        // The id is checked before the pattern, and SkipReason relies on this same order to name
        // the cause.
        if (!PlcChannelId.TryParse(slot.Id, out int moduleSlot, out int channel))
        {
            return null;
        }

        if (pattern is null)
        {
            return null;
        }

        string newLabel = PlcAddresser.Format(pattern.Pattern, moduleSlot, channel, number);
        return new PlcAddressChange(slot.Id, slot.PlcKind, slot.Label, newLabel);
    }

    /// <summary>The user-facing reason a channel could not be renumbered.</summary>
    private string SkipReason(FunctionSlot slot)
    {
        if (!PlcChannelId.TryParse(slot.Id, out _, out _))
        {
            // Plain string, not interpolated: the braces are meant to appear literally in the
            // message.
            return "its id does not follow the \"{slot}:{ch}\" convention, so its rack slot and channel cannot be read back.";
        }

        return $"this project defines no address pattern named \"{slot.PlcKind}\".";
    }

    /// <summary>
    /// Turns a module list into channel slots, or a refusal the caller reports verbatim.
    /// </summary>
    private ChannelSet BuildChannels(IReadOnlyList<PlcModuleSpec> modules, IReadOnlyList<FunctionSlot> existingSlots)
    {
        List<string> problems = [];
        List<FunctionSlot> built = [];
        // Ids compare ordinally, with case, unlike kinds and labels, which ignore case.
        HashSet<string> usedIds = new(existingSlots.Select(slot => slot.Id), StringComparer.Ordinal);
        List<string> repeatedIds = [];

        for (int index = 0; index < modules.Count; index++)
        {
            PlcModuleSpec module = modules[index];
            int position = index + 1;
            // Problems are collected rather than returned at the first one, so a single refusal
            // lists every bad module.
            string? moduleProblem = Problem(module, position);
            if (moduleProblem is not null)
            {
                problems.Add(moduleProblem);
                // A bad module adds no channels, and its ids are never claimed, so they cannot
                // cause repeat reports later.
                continue;
            }

            PlcAddressPattern? pattern = project.Settings.FindPlcAddressPattern(module.Kind);
            if (pattern is null)
            {
                problems.Add($"Module {position} asks for address kind \"{module.Kind}\", which this project's PLC address-pattern table does not define.");
                continue;
            }

            for (int within = 0; within < module.ChannelCount; within++)
            {
                string id = module.ChannelIdAt(within);
                // A repeated id is recorded and skipped, so ids later in the same module are still
                // checked.
                if (!usedIds.Add(id))
                {
                    repeatedIds.Add(id);
                    continue;
                }

                string? description = module.DescriptionAt(within);
                // The channel number passed is the index within the module, starting at 0, while
                // NumberAt decides the running address number.
                string label = PlcAddresser.Format(pattern.Pattern, module.Slot, within, module.NumberAt(within, pattern));
                built.Add(new FunctionSlot(id, label, FunctionSlotKind.PlcChannel, Max: 1, description, PlcKind: pattern.Key));
            }
        }

        if (repeatedIds.Count > 0)
        {
            // Distinct keeps the first-seen order, so an id claimed three times is named once.
            problems.Add("Channel id(s) " + string.Join(", ", repeatedIds.Distinct(StringComparer.Ordinal)) + " already exist on the device or are claimed twice by this configuration; each module needs its own rack slot.");
        }

        if (problems.Count > 0)
        {
            // Warnings are not computed for a refused set.
            return new ChannelSet([], [], string.Join(" ", problems));
        }

        // The duplicate check covers the whole resulting set - existing channels plus
        // new ones.
        IEnumerable<(string Id, string Label)> channels = existingSlots
            .Where(slot => slot.Kind == FunctionSlotKind.PlcChannel)
            .Concat(built)
            .Select(slot => (slot.Id, slot.Label));

        return new ChannelSet(built, DuplicateAddressWarnings(channels), null);
    }

    /// <summary>
    /// Why a module specification cannot be turned into channels; null when it can.
    /// </summary>
    private static string? Problem(PlcModuleSpec module, int position)
    {
        if (string.IsNullOrWhiteSpace(module.Kind))
        {
            return $"Module {position} names no address kind.";
        }

        if (module.ChannelCount < 1)
        {
            return $"Module {position} ({module.Kind}) has {module.ChannelCount} channels; it needs at least one.";
        }

        if (module.ChannelCount > MaxChannelsPerModule)
        {
            return $"Module {position} ({module.Kind}) declares {module.ChannelCount} channels; {MaxChannelsPerModule} is the most this configurator will build at once.";
        }

        if (module.Slot < 0)
        {
            return $"Module {position} ({module.Kind}) sits in rack slot {module.Slot}; slots start at 0.";
        }

        if (module.StartNumber < 0)
        {
            return $"Module {position} ({module.Kind}) starts numbering at {module.StartNumber}; numbering starts at 0.";
        }

        // Pattern matching on a nullable int: null passes, and only an explicit step below 1 is
        // refused.
        if (module.NumberStep is < 1)
        {
            return $"Module {position} ({module.Kind}) steps its numbering by {module.NumberStep}, so every channel would take the same address.";
        }

        return null;
    }

    /// <summary>
    /// One human-readable warning per address held by more than one channel, in the order
    /// the addresses first appear.
    /// </summary>
    private static IReadOnlyList<string> DuplicateAddressWarnings(
        IEnumerable<(string Id, string Label)> channels)
    {
        // Labels that differ only in case count as the same address.
        Dictionary<string, List<string>> holdersByLabel = new(StringComparer.OrdinalIgnoreCase);
        List<string> labelOrder = [];
        foreach ((string id, string label) in channels)
        {
            // Blank labels never count as a collision.
            if (string.IsNullOrWhiteSpace(label))
            {
                continue;
            }

            if (!holdersByLabel.TryGetValue(label, out List<string>? holders))
            {
                // Order is recorded at the first sighting, so the warnings follow the order of the
                // channel list rather than the dictionary's order.
                holdersByLabel[label] = holders = [];
                labelOrder.Add(label);
            }

            holders.Add(id);
        }

        List<string> warnings = [];
        foreach (string label in labelOrder)
        {
            List<string> holders = holdersByLabel[label];
            // A channel with the same id listed twice would also count twice here.
            if (holders.Count >= 2)
            {
                warnings.Add($"Address \"{label}\" is used by {holders.Count} channels: {string.Join(", ", holders)}.");
            }
        }

        return warnings;
    }

    /// <summary>A built channel list, or why none could be built.</summary>
    private sealed record ChannelSet(
        IReadOnlyList<FunctionSlot> Slots,
        IReadOnlyList<string> Warnings,
        string? Refusal);
}
