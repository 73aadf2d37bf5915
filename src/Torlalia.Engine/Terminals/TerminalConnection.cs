using Torlalia.Core;

namespace Torlalia.Engine.Terminals;

/// <summary>
/// One connection a terminal side reaches: a device pin, another strip's terminal, a page link or a plug pin.
/// </summary>
/// <remarks>
/// <paramref name="PageId"/>, <paramref name="PageNumber"/> and <paramref name="Location"/> say where it is drawn; the
/// device, strip, terminal and plug ids name what it reaches.
/// </remarks>
public sealed record TerminalConnection(
    TerminalConnectionKind Kind,
    string Text,
    ElementId ElementId,
    string PinId,
    PageId? PageId,
    int? PageNumber,
    string Location,
    DeviceId? DeviceId = null,
    StripId? StripId = null,
    TerminalId? TerminalId = null,
    PlugId? PlugId = null)
{
    /// <inheritdoc />
    public override string ToString() => Text;
}

/// <summary>
/// A strip's terminal list: one row per terminal, with the instance the pages place for it and what each side reaches.
/// </summary>
public sealed record TerminalList(
    StripId StripId,
    string Tag,
    string Location,
    IReadOnlyList<TerminalListRow> Rows,
    IReadOnlyList<DanglingTerminalInstance> Dangling)
{
    /// <summary>The rows whose terminal a page places.</summary>
    public IEnumerable<TerminalListRow> Placed => Rows.Where(row => row.IsPlaced);

    /// <summary>The rows whose terminal no page places.</summary>
    public IEnumerable<TerminalListRow> Unplaced => Rows.Where(row => !row.IsPlaced);

    /// <inheritdoc />
    public override string ToString() =>
        $"{Tag}: {Rows.Count} terminal(s)" + (Dangling.Count > 0 ? $", {Dangling.Count} dangling graphic(s)" : string.Empty);
}
