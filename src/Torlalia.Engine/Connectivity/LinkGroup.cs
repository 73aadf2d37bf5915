using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// A <c>Page Connector</c> designation — the labelled, cross-page handshake between two (or more)
/// Page Link Arrows.
/// </summary>
public sealed class LinkGroup
{
    internal LinkGroup(string id, IReadOnlyList<ElementId> arrowIds)
    {
        Id = id;
        ArrowIds = arrowIds;
    }

    /// <summary>The designation. Empty for an unnamed, anonymous link.</summary>
    public string Id { get; }

    /// <summary>The arrow(s) carrying it, ordered by id. Normally exactly two.</summary>
    public IReadOnlyList<ElementId> ArrowIds { get; }

    /// <summary>
    /// Exactly two arrows is the normal handshake; one means the other side is missing, more than
    /// two is a multi-drop link.
    /// </summary>
    public bool IsPaired => ArrowIds.Count == 2;
    public bool IsUnpaired => ArrowIds.Count == 1;
    public bool IsMultiDrop => ArrowIds.Count > 2;
    public bool IsUnnamed => string.IsNullOrWhiteSpace(Id);
}
