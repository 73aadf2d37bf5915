using System.Runtime.CompilerServices;
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Connectivity;

namespace Torlalia.Engine.Terminals;

/// <summary>
/// <para>One row of the terminal list: a rail position with its two wire
/// legs, number, kind, cross-section, and location. The two legs are the
/// <b>internal</b> side (<see cref="Internal"/>) and the <b>external</b>
/// side (<see cref="External"/>), in <see cref="TerminalSide"/> terms.</para>
///
/// <para><see cref="InstanceId"/>/<see cref="PageId"/>/<see cref="PageNumber"/>/
/// <see cref="At"/> are the terminal's identity plus its placement: for a
/// placed terminal they are filled, for an unplaced one they are
/// <b>null</b>. <see cref="At"/> is where the instance sits on
/// <see cref="PageId"/>.</para>
/// </summary>
/// <remarks>
/// <para><paramref name="BlockId"/>/<paramref name="Level"/>/
/// <paramref name="LevelCount"/> describe the structured-terminal block
/// this row's <paramref name="TerminalId"/> hangs under and that block's
/// level range at this rail position; they default to the classic-terminal
/// values (<c>""</c>, 1, 1).
/// <paramref name="JumperToNextLevel"/> is the structured analogue of
/// <paramref name="JumperToNext"/>: this level ties to the block's next
/// level at this rail position rather than the next rail over.</para>
/// </remarks>
public sealed partial record TerminalListRow(
    StripId StripId,
    TerminalId TerminalId,
    int RailIndex,
    string Number,
    TerminalKind Kind,
    double CsaMm2,
    bool JumperToNext,
    ElementId? InstanceId,
    PageId? PageId,
    int? PageNumber,
    Point2D? At,
    string Location,
    TerminalSideView Internal,
    TerminalSideView External,
    string BlockId = "",
    int Level = 1,
    int LevelCount = 1,
    bool JumperToNextLevel = false)
{
    /// <summary>The view of the given side; anything but the internal side yields <see cref="External"/>.</summary>
    public TerminalSideView SideOf(TerminalSide side) => side switch
    {
        TerminalSide.Internal => Internal,
        _ => External,
    };

    /// <summary>An instance on a page stands for this terminal: an unplaced row has no <see cref="InstanceId"/>.</summary>
    public bool IsPlaced => InstanceId is not null;

    /// <summary>No wires on either side.</summary>
    public bool IsSpare => Internal.IsEmpty && External.IsEmpty;

    /// <summary>
    /// Renders as "Number: internal text | external text"; an empty side contributes an empty
    /// string, so a spare row reads "Number:  | ".
    /// </summary>
    public override string ToString() => $"{Number}: {Internal.Text} | {External.Text}";
}

/// <summary>
/// <para>Which two of a terminal's pins are its sides: internal is
/// <c>"1"</c>, external is <c>"2"</c>. Definitions whose pins carry other
/// ids are resolved through <see cref="TerminalSymbols.PinIdFor"/>.
/// <see cref="Both"/> enumerates both sides in order (internal then
/// external).</para>
/// </summary>
public static class TerminalSideConvention
{
    /// <summary>
    /// These ids are only the preferred ones; PinIdFor falls back to declared pin order when a
    /// two-pin definition uses other ids.
    /// </summary>
    public const string InternalPinId = "1";
    public const string ExternalPinId = "2";

    /// <summary>
    /// Every value other than Internal maps to the external pin, matching SideOf on the row, so the
    /// two never disagree.
    /// </summary>
    public static string PinIdOf(TerminalSide side) => side switch
    {
        TerminalSide.Internal => InternalPinId,
        _ => ExternalPinId,
    };

    /// <summary>
    /// Same fallthrough as PinIdOf: any non-internal side is described as "external".
    /// </summary>
    public static string Describe(TerminalSide side) => side switch
    {
        TerminalSide.Internal => "internal",
        _ => "external",
    };

    /// <summary>
    /// Order matters to callers that iterate sides: internal is always first, external second.
    /// </summary>
    public static IReadOnlyList<TerminalSide> Both { get; } = [TerminalSide.Internal, TerminalSide.External];
}

/// <summary>
/// <para>One side of a terminal. <see cref="PinId"/> is the symbol pin that
/// side attaches to; <see cref="Connections"/> are its connections, whose
/// <see cref="TerminalConnection.Text"/>s are joined by <see cref="Text"/>.</para>
///
/// <para><see cref="NetId"/> is the net the side belongs to, or
/// <see langword="null"/> where there is none.</para>
///
/// <para><see cref="Unbound"/> is the degenerate case of a side whose pin
/// id could not be resolved: no pin, no net, no connections.</para>
/// </summary>
public sealed record TerminalSideView(
    TerminalSide Side,
    string? PinId,
    NetId? NetId,
    IReadOnlyList<TerminalConnection> Connections,
    IReadOnlyList<string> WireNumbers)
{
    /// <summary>
    /// Emptiness is judged by connections alone; a side with a pin and a net but no connections
    /// still counts as empty.
    /// </summary>
    public bool IsEmpty => Connections.Count == 0;

    /// <summary>Every connection's <see cref="TerminalConnection.Text"/>, joined — empty for an empty side.</summary>
    public string Text => string.Join(", ", Connections.Select(static connection => connection.Text));

    /// <summary>
    /// Joined in list order with ", "; an empty list gives an empty string.
    /// </summary>
    public string WireNumberText => string.Join(", ", WireNumbers);

    /// <summary>A side whose PinId could not be resolved — empty, net-less.</summary>
    public static TerminalSideView Unbound(TerminalSide side) => new(
        side, PinId: null, NetId: null, Array.Empty<TerminalConnection>(), Array.Empty<string>());

    /// <summary>
    /// Uses the same side wording as TerminalSideConvention.Describe, e.g. "internal: X1, X2".
    /// </summary>
    public override string ToString() => $"{TerminalSideConvention.Describe(Side)}: {Text}";
}
