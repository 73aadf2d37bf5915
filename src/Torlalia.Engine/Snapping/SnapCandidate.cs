using Torlalia.Core;
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Snapping;

/// <summary>A single snap target: a world point, its kind, its distance from the cursor, and — when it
/// belongs to a placed element — that element's identity. Grid candidates carry no element.</summary>
/// <param name="Point">The snapped world position in page coordinates (mm).</param>
/// <param name="Kind">Which class of target produced this candidate.</param>
/// <param name="ElementId">The placed element the target belongs to (<c>null</c> for grid candidates).</param>
/// <param name="PinId">The connection-pin id when the target is a symbol pin; otherwise <c>null</c>.</param>
/// <param name="DistanceMm">Distance from the cursor to the snapped point, in mm; used to break ties.</param>
public readonly record struct SnapCandidate(
    Point2D Point,
    SnapKind Kind,
    ElementId? ElementId,
    string? PinId,
    double DistanceMm);
