using System.Globalization;
using Torlalia.Engine.Reports;
using Torlalia.Export.Pdf.Schedules;

namespace Torlalia.Export.Csv;

/// <summary>
/// The device schedule as two CSV files, with the columns of the PDF device schedule
/// (<see cref="ScheduleLayout.DeviceColumns"/>): the device list, one row per device, and the
/// device contacts, one row per slot with its spare slots marked.
/// </summary>
public static class DeviceScheduleCsvWriter
{
    /// <summary>The device columns — TAG, CLASS, DESCRIPTION, SHEETS; the rest are the slot columns.</summary>
    private const int DeviceColumnCount = 4;

    /// <summary>Writes one row per device to <paramref name="path"/>, overwriting it.</summary>
    public static void WriteDevicesFile(string path, DeviceSchedule schedule)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        var headings = ScheduleLayout.DeviceColumns.Take(DeviceColumnCount).Select(column => column.Heading).ToList();
        CsvFile.Write(path, headings, schedule.Rows.Select(device => (IReadOnlyList<string>)
        [
            device.Tag,
            device.ClassKey,
            device.Description,
            // Sheet numbers are invariant, e.g. pages 3 and 12 give "3, 12".
            string.Join(", ", device.PageNumbers.Select(number => number.ToString(CultureInfo.InvariantCulture))),
        ]));
    }

    /// <summary>Writes one row per slot of every device to <paramref name="path"/>, overwriting it;
    /// a spare slot's usage reads <see cref="DeviceScheduleTable.SpareMarker"/>.</summary>
    public static void WriteSlotsFile(string path, DeviceSchedule schedule)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        var headings = new List<string> { ScheduleLayout.DeviceColumns[0].Heading };
        headings.AddRange(ScheduleLayout.DeviceColumns.Skip(DeviceColumnCount).Select(column => column.Heading));
        CsvFile.Write(path, headings, schedule.Rows.SelectMany(device => device.Slots.Select(slot => (IReadOnlyList<string>)
        [
            device.Tag,
            slot.Label,
            slot.Kind.ToString(),
            slot.IsSpare ? DeviceScheduleTable.SpareMarker : string.Join(", ", slot.References),
        ]).Concat(device.UnslottedReferences.Count == 0 ? [] : [(IReadOnlyList<string>)
        [
            // References not tied to a slot follow the slots, as on the PDF schedule.
            device.Tag,
            DeviceScheduleTable.UnslottedLabel,
            "",
            string.Join(", ", device.UnslottedReferences),
        ]])));
    }
}
