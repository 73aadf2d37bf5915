namespace Torlalia.Core.Documents;

/// <summary>
/// The drawing's identity: what it is, who for, and where it is now.
///
/// Separate from <see cref="ProjectSettings"/>: the settings are conventions; this is the drawing record.
/// </summary>
public sealed class ProjectMetadata
{
    /// <summary>The drawing's title, as it appears in the title block.</summary>
    public string Title { get; internal set; } = "";

    /// <summary>Internal job or folio number.</summary>
    public string JobNumber { get; internal set; } = "";

    /// <summary>Who the work is for.</summary>
    public string Client { get; internal set; } = "";

    /// <summary>
    /// Where the work is installed or delivered. Empty until set.
    /// </summary>
    public string Site { get; internal set; } = "";

    /// <summary>Who produced the drawing.</summary>
    public string Designer { get; internal set; } = "";
    /// <summary>
    /// Left unset, this holds default(DateOnly), so a new project carries no meaningful creation
    /// date until one is assigned.
    /// </summary>
    public DateOnly Created { get; internal set; }

    /// <summary>
    /// Free text rather than an enum. A new drawing starts as "PRELIMINARY" until the owner changes
    /// it.
    /// </summary>
    public string DrawingStatus { get; internal set; } = "PRELIMINARY";
    /// <summary>
    /// Rows are appended in issue order. Nothing here sorts them or checks that revision labels are
    /// unique.
    /// </summary>
    private readonly List<RevisionEntry> _revisions = [];

    /// <summary>
    /// The revision table, in issue order.
    ///
    /// The collection is exposed read-only and edited through the owner.
    /// </summary>
    public IReadOnlyList<RevisionEntry> Revisions => _revisions;

    /// <summary>
    /// This is the live backing list for Revisions, not a copy.
    /// </summary>
    internal List<RevisionEntry> RevisionsMutable => _revisions;
}

/// <summary>One row of a drawing's revision table.</summary>
/// <param name="Rev">Revision letter or number as printed, e.g. "A" or "2". Kept as text: revision schemes vary.</param>
/// <param name="Description">What changed, in plain language.</param>
/// <param name="Date">When this revision was issued.</param>
/// <param name="By">Who made the change.</param>
public sealed record RevisionEntry(string Rev, string Description, DateOnly Date, string By);
