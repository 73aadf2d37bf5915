using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlalia.Engine.Numbering;

/// <summary>
/// One net of a wire-number plan: what its wires carry now and what the plan calls it.
/// </summary>
/// <param name="PageNumber">The first page the net is drawn on; null when it is on none.</param>
/// <param name="OldNumbers">The distinct numbers the net's wires carry now, in wire order.</param>
/// <param name="NewNumber">The number the plan gives the net; a conflicting net keeps what it says.</param>
/// <param name="Changed">Whether the plan writes to at least one of the net's wires.</param>
/// <param name="HasConflict">The wires already say two things, so the net is left alone.</param>
public sealed record WireNumberChange(
    int? PageNumber,
    NetId Net,
    IReadOnlyList<ElementId> Wires,
    IReadOnlyList<string> OldNumbers,
    string NewNumber,
    bool Changed,
    bool HasConflict)
{
    /// <summary>The old numbers joined with ", "; empty for an unnumbered net.</summary>
    public string OldNumberText => string.Join(", ", OldNumbers);

    /// <inheritdoc />
    public override string ToString() => $"{Net}: {OldNumberText} → {NewNumber}";
}

/// <summary>One wire's new number, as the apply step writes it.</summary>
public sealed record WireNumberAssignment(ElementId WireId, string Number);

/// <summary>
/// A net that already carries several distinct wire numbers where a renumbering scheme
/// would force a choice. These are reported and left alone rather than silently merged.
/// </summary>
public sealed record WireNumberConflict(
    NetId Net,
    int? PageNumber,
    IReadOnlyList<string> Numbers)
{
    /// <summary>
    /// Each number is wrapped in double quotes so an empty or space-padded number stays visible;
    /// the page part is dropped when PageNumber is null.
    /// </summary>
    public string Text => $"Net {Net}"
        + (PageNumber is int page ? $" on page {page}" : "")
        + $" already carries {Numbers.Count} different wire numbers: "
        + string.Join(", ", Numbers.Select(number => $"\"{number}\""))
        + ".";

    /// <summary>
    /// Reports and logs show the same sentence as Text.
    /// </summary>
    public override string ToString() => Text;
}

/// <summary>A net the renumbering engine could not cover at all.</summary>
public sealed record SkippedNet(NetId Net, int? PageNumber, string Reason)
{
    /// <summary>
    /// Shows only the net and reason; PageNumber is left out.
    /// </summary>
    public override string ToString() => $"{Net}: {Reason}";
}

/// <summary>
/// One contiguous run of numbers the renumbering engine understood as a single series.
/// </summary>
public sealed record WireNumberSeries(string Prefix, int FirstNumber, int Count)
{
    /// <summary>The last number of the run.</summary>
    public int LastNumber => Count <= 0 ? FirstNumber : FirstNumber + Count - 1;

    /// <summary>
    /// An empty run reads "none" rather than a range like P5…P4 built from FirstNumber alone.
    /// </summary>
    public override string ToString() => Count == 0
        ? "\"" + Prefix + "\": none"
        : $"\"{Prefix}\": {Prefix}{FirstNumber}…{Prefix}{LastNumber} ({Count} net(s))";
}

/// <summary>
/// The outcome of re-deriving a project's wire numbers under a scheme (1.2.6).
///
/// A plan is data: it is computed once against a frozen snapshot of the project, and the
/// preview the user reads is the same value the apply step writes - they cannot disagree.
/// </summary>
public sealed record WireNumberPlan(
    WireNumberMode Mode,
    int StartAt,
    IReadOnlyList<WireNumberChange> Preview,
    IReadOnlyList<WireNumberAssignment> Assignments,
    IReadOnlyList<WireNumberConflict> Conflicts,
    IReadOnlyList<SkippedNet> Skipped,
    IReadOnlyList<WireNumberSeries> Series)
{
    /// <summary>How many nets the scheme would actually renumber.</summary>
    public int ChangedCount => Preview.Count(row => row.Changed);

    /// <summary>True when there is nothing to write back.</summary>
    public bool IsNoOp => Assignments.Count == 0;

    /// <summary>
    /// ChangedCount counts nets while Assignments counts wires, so the two can differ for the same
    /// plan.
    /// </summary>
    public override string ToString() =>
        $"{Mode}: {Preview.Count} net(s), {ChangedCount} changed, "
        + $"{Assignments.Count} wire(s), {Skipped.Count} skipped, {Conflicts.Count} conflict(s)";
}
