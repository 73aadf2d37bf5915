using Torlalia.Core;
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// A placed symbol pin that no wire or junction terminates on,
/// together with its location and the page it lies on.
/// </summary>
/// <param name="PageId">The page that carries the instance.</param>
/// <param name="Pin">The unconnected pin.</param>
/// <param name="PinLabel">
/// The pin's name in its symbol definition, or <see langword="null"/> when
/// the pin has none.
/// </param>
/// <param name="At">The pin endpoint position in page coordinates (mm).</param>
public sealed record UnconnectedPin(PageId PageId, PinRef Pin, string? PinLabel, Point2D At)
{
    /// <summary>The instance carrying the pin.</summary>
    public ElementId InstanceId => Pin.InstanceId;

    /// <summary>The pin id inside its symbol definition.</summary>
    public string PinId => Pin.PinId;
}
