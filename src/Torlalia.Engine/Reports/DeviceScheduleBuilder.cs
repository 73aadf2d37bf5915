using System.Linq;
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.CrossReferences;

namespace Torlalia.Engine.Reports;

/// <summary>
/// Projects a project's device register (ADR 0023) into a device schedule.
/// One row per register entry in natural tag order, each carrying a column
/// per function slot the device defines, and which sheets place it.
///
/// Slot usage is by identity: a placed symbol that names a slot the device
/// defines occupies that slot. One naming a slot the device does not define,
/// or none at all, is reported as unslotted, so slotted and ad-hoc use of the
/// same device stay visible rather than merged. Instances not linked to a
/// device are left out.
/// </summary>
public sealed class DeviceScheduleBuilder
{
    private readonly Project project;

    public DeviceScheduleBuilder(Project project)
    {
        this.project = project;
    }

    public DeviceSchedule Build()
    {
        // Symbols with no device link are dropped here, so they never reach any row; the lookup
        // returns an empty sequence for a device with no placements.
        var byDevice = project.Pages
            .SelectMany(sheet => sheet.Elements.OfType<SymbolInstance>()
                .Where(instance => instance.DeviceId is not null)
                .Select(instance => (Page: sheet, Instance: instance)))
            .ToLookup(entry => entry.Instance.DeviceId!.Value);

        // Every device gets a row even when nothing places it, so the schedule lists the whole
        // register.
        var rows = project.Devices.OrderBy(device => device.Tag, NaturalTagOrder.Instance)
            .Select(device => BuildRow(device, byDevice[device.Id])).ToList();

        return new DeviceSchedule(rows);
    }

    private DeviceScheduleRow BuildRow(
        Device device, IEnumerable<(Page Page, SymbolInstance Instance)> placed)
    {
        // Materialised once because the slot loop and the unslotted filter each enumerate it
        // again.
        var instances = placed.ToList();

        var slots = device.FunctionSlots
            .Select(slot => new DeviceSlotUsage(
                slot.Id,
                slot.Label,
                slot.Kind,
                ReferencesOf(instances.Where(entry => entry.Instance.FunctionSlotId == slot.Id)),
                slot.Description))
            .ToList();

        // A slot id the device does not define lands here too, so a stale or mistyped slot
        // reference stays visible instead of vanishing.
        var unslotted = ReferencesOf(instances.Where(entry =>
            entry.Instance.FunctionSlotId is null ||
            device.FindSlot(entry.Instance.FunctionSlotId) is null));

        // Sheet numbers are de-duplicated: a device placed three times on sheet 4 lists sheet 4
        // once.
        var sheets = instances.Select(entry => entry.Page.Number).Distinct().Order().ToList();

        return new DeviceScheduleRow(
            device.Id, device.Tag, device.ClassKey, device.Description, device.Function,
            device.Location, sheets, slots, unslotted);
    }

    // Ordered by sheet number, then by the reference text.
    private IReadOnlyList<string> ReferencesOf(IEnumerable<(Page Page, SymbolInstance Instance)> placed) =>
        placed
            .Select(entry => (Sheet: entry.Page.Number, Reference: LocationOf(entry)))
            .OrderBy(reference => reference.Sheet)
            .ThenBy(reference => reference.Reference, StringComparer.Ordinal)
            .Select(reference => reference.Reference)
            .ToList();

    // The sheet-and-zone reference of a placed symbol in the project's cross-reference format.
    private string LocationOf((Page Page, SymbolInstance Instance) placed) =>
        CrossRefFormat.Render(project.Settings.CrossRefFormat, placed.Page,
            GridReference.ZoneOf(placed.Page, placed.Instance));

    // Natural order for the device register: tags sort by their leading text
    // and then by their number, so -PLC-U2 reads before -PLC-U10. Plain
    // ordinal sorting would put every single-digit number before every
    // two-digit one.
    private sealed class NaturalTagOrder : IComparer<string>
    {
        internal static NaturalTagOrder Instance { get; } = new();

        public int Compare(string? x, string? y)
        {
            // A null tag compares as an empty one, which has no prefix and number -1, so it sorts
            // first.
            var (prefixA, numberA, suffixA) = Split(x ?? "");
            var (prefixB, numberB, suffixB) = Split(y ?? "");

            // Prefixes compare ordinally and case-sensitively, so "-plc" and "-PLC" do not group
            // together.
            var byPrefix = string.Compare(prefixA, prefixB, StringComparison.Ordinal);
            if (byPrefix != 0)
            {
                return byPrefix;
            }

            // Equal numbers fall through to the suffix, so "-K1A" sorts before "-K1B".
            var byNumber = numberA.CompareTo(numberB);
            return byNumber != 0 ? byNumber : string.Compare(suffixA, suffixB, StringComparison.Ordinal);
        }

        private static (string Prefix, long Number, string Suffix) Split(string tag)
        {
            // Only the first digit run counts as the number; for "-X1.2" the prefix is "-X",
            // number 1 and suffix ".2".
            int start = 0;
            while (start < tag.Length && !char.IsAsciiDigit(tag[start]))
            {
                start++;
            }

            int end = start;
            while (end < tag.Length && char.IsAsciiDigit(tag[end]))
            {
                end++;
            }

            // No number at all sorts before the numbered ones with the same
            // prefix; a digit run too long to parse is treated the same way.
            var number = end > start && long.TryParse(tag.AsSpan(start, end - start), out var value) ? value : -1;
            // With no digits, start and end both equal the length, so the whole tag becomes the
            // prefix and the suffix is empty.
            return (tag[..start], number, tag[end..]);
        }
    }
}
