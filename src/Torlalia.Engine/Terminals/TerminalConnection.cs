using Torlalia.Core;

namespace Torlalia.Engine.Terminals;

/// <summary>
/// One thing reaching along a page-object: a wire, artwork an element draws there, or a horizontal graphics connection link.
/// </summary>
/// <remarks>
/// <paramref name="PageId"/>, <paramref name="PageNumber"/>, <paramref name="Location"/>, the device, strip, terminal and
/// plug the reach beyond S1004177 and S1004234 (Terminal.docx, Cable.docx): COPA names its pages only by number
/// (PAGEINDIZES), and no strip or terminal format places the terminal list by strip or by terminal.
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
/// A strip's terminal list: one row per instance of it the documentation pages place, each reached for what it names
/// (Terminal.docx).
/// </summary>
public sealed record TerminalList(
    StripId StripId,
    string Tag,
    string Location,
    IReadOnlyList<TerminalListRow> Rows,
    IReadOnlyList<DanglingTerminalInstance> Dangling)
{
    /// <summary>The rows the documentation pages describe the terminal's pad on: what of the list a page generator sets in type.</summary>
    public IEnumerable<TerminalListRow> Placed => Rows.Where(row => row.IsPlaced);

    /// <summary>The rows no documentation page describes the terminal's pad on: listed rows no page sketches.</summary>
    public IEnumerable<TerminalListRow> Unplaced => Rows.Where(row => !row.IsPlaced);

    /// <inheritdoc />
    public override string ToString() =>
        $"{Tag}: {Rows.Count} terminal(s)" + (Dangling.Count > 0 ? $", {Dangling.Count} dangling graphic(s)" : string.Empty);
}
