using Torlalia.Core;

namespace Torlalia.Engine.HitTesting;

/// <summary>
/// The immutable value returned from hit testing: which element was hit, how, and at what cost.
/// PinId holds a raw pin id string, never a PinId.
/// </summary>
public readonly record struct HitResult(
    ElementId ElementId,
    HitKind Kind,
    string? PinId,
    double DistanceMm);
