using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// A wire end that attaches to nothing. <see cref="BrokenRef"/> is the designation if it was meant to
/// join something but its <c>ConnectionRef</c> no longer resolves.
/// </summary>
public sealed record DanglingEnd(PageId PageId, ElementId WireId, WireEnd End, Point2D At, ConnectionRef? BrokenRef = null)
{
    /// <summary>
    /// True only for an end that named a connection which no longer resolves; an end with no
    /// reference at all is dangling but not broken.
    /// </summary>
    public bool IsBrokenReference => BrokenRef is not null;
}
