using Torlalia.Engine.Reports;
using Torlalia.Engine.Terminals;

namespace Torlalia.Export.Pdf;

/// <summary>
/// Schedule appended to a project's wiring drawings (spec 0.08.11). Plan and
/// schedule sections share one pagination, and so live in one contents tree.
/// </summary>
public sealed record ScheduleAppendix(IReadOnlyList<TerminalList> TerminalSchedules,
    DeviceSchedule? DeviceSchedule = null,
    IReadOnlyList<TerminalList>? TerminalPlans = null)
{
    public static ScheduleAppendix Empty { get; } = new(Array.Empty<TerminalList>());

    /// <summary>
    /// A null plan list reads as empty, so callers never need a null check.
    /// </summary>
    public IReadOnlyList<TerminalList> Plans => TerminalPlans ?? Array.Empty<TerminalList>();

    /// <summary>
    /// True only when all three sections are absent; an empty device schedule object still counts
    /// as present.
    /// </summary>
    public bool IsEmpty =>
        TerminalSchedules.Count == 0 && DeviceSchedule == null && Plans.Count == 0;
}
