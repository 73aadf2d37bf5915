namespace Torlalia.Engine.Reports;

/// <summary>Project device rows grouped by symbol definition — the caller's device-schedule report,
/// ready for a text/CSV exporter to serialise.</summary>
public sealed record DeviceSchedule(IReadOnlyList<DeviceScheduleRow> Rows)
{
    /// <summary>
    /// Counts rows, not device quantities: each row is one symbol-definition group.
    /// </summary>
    public override string ToString() => $"{Rows.Count} device(s)";
}
