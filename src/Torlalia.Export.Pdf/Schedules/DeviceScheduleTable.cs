/*
 * Turns a device schedule into a printable table under the fixed device columns. Each device
 * expands into one row per slot, plus one row for references not tied to a slot, and the device's
 * rows stay together in the schedule's order. The subtitle gives the device count, so 12 devices
 * read "12 DEVICE(S)".
 */
using System.Globalization;
using Torlalia.Engine.Reports;

namespace Torlalia.Export.Pdf.Schedules;

/// <summary>
/// Device list as printed paper (spec 0.08.11): one row per controlled slot,
/// devices with no card as a single unslotted row.
/// </summary>
internal static class DeviceScheduleTable
{
    public const string SectionTitle = "DEVICE SCHEDULE";
    public const string SpareMarker = "SPARE";
    public const string UnslottedLabel = "UNSLOTTED";

    public static ScheduleTable Build(DeviceSchedule schedule)
    {
        ArgumentNullException.ThrowIfNull(schedule);

        var rows = new List<ScheduleRow>();
        foreach (var row in schedule.Rows)
        {
            AddDevice(rows, row);
        }

        return new ScheduleTable(SectionTitle, Subtitle(schedule),
            ScheduleLayout.DeviceColumns, rows);
    }

    static string Subtitle(DeviceSchedule schedule)
    {
        var devices = schedule.Rows.Count.ToString(CultureInfo.InvariantCulture);
        return $"{devices} DEVICE(S)";
    }

    static void AddDevice(List<ScheduleRow> rows, DeviceScheduleRow device)
    {
        // Only the first usage line repeats the tag (bold), class, description and sheets, and
        // only that row passes true as the row flag. Later lines blank those four cells, so a
        // device with two slots and unslotted references yields three rows with the tag on the
        // first only.
        var usage = UsageLines(device);
        for (var line = 0; line < usage.Count; line++)
        {
            var first = line == 0;
            var (label, kind, references) = usage[line];
            rows.Add(new ScheduleRow(new[]
            {
                first ? new ScheduleCell(device.Tag, Bold: true) : Blank,
                first ? new ScheduleCell(ScheduleText.OrEmpty(device.ClassKey)) : Blank,
                first ? new ScheduleCell(ScheduleText.OrEmpty(device.Description)) : Blank,
                first ? new ScheduleCell(Sheets(device)) : Blank,
                label,
                kind,
                references,
            }, first));
        }
    }

    static IReadOnlyList<(ScheduleCell Label, ScheduleCell Kind, ScheduleCell References)> UsageLines(DeviceScheduleRow device)
    {
        // The extra place covers the optional unslotted line.
        var lines = new List<(ScheduleCell Label, ScheduleCell Kind, ScheduleCell References)>(device.Slots.Count + 1);
        foreach (var slot in device.Slots)
        {
            // A spare slot shows a bold SPARE marker instead of its references.
            lines.Add((
                new ScheduleCell(ScheduleText.OrEmpty(slot.Label)),
                new ScheduleCell(slot.Kind.ToString()),
                slot.IsSpare ? new ScheduleCell(SpareMarker, Bold: true) : new ScheduleCell(Join(slot.References))));
        }

        if (device.UnslottedReferences.Count > 0)
        {
            lines.Add((
                new ScheduleCell(UnslottedLabel),
                new ScheduleCell("—"),
                new ScheduleCell(Join(device.UnslottedReferences))));
        }

        // A device with no slots and no unslotted references still gets one row of dashes, so it
        // is never dropped from the table.
        if (lines.Count == 0)
        {
            lines.Add((new ScheduleCell("—"), new ScheduleCell("—"), new ScheduleCell("—")));
        }

        return lines;
    }

    /// <summary>
    /// This is a property, so each use builds a new empty cell.
    /// </summary>
    static ScheduleCell Blank => new(string.Empty);

    /// <summary>
    /// Page numbers are formatted invariantly and joined with commas, so pages 3 and 7 give "3, 7".
    /// </summary>
    static string Sheets(DeviceScheduleRow device) =>
        ScheduleText.OrEmpty(string.Join(", ", device.PageNumbers.Select(number =>
            number.ToString(CultureInfo.InvariantCulture))));

    static string Join(IReadOnlyList<string> references) =>
        ScheduleText.OrEmpty(string.Join(", ", references));
}
