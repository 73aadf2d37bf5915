namespace Torlalia.Core.Documents;


/// <summary>
/// A reference to a connection point. To a device pin: <c>ToPin(elementId, "L1")</c>.
/// To a junction: <c>ToJunction(id)</c>, with a null PinId.
/// </summary>
public readonly record struct ConnectionRef(ElementId ElementId, string? PinId)
{
    /// <summary>
    /// A pin reference always carries a pin id; a null PinId marks the reference as pointing at a
    /// junction.
    /// </summary>
    public static ConnectionRef ToPin(ElementId element, string pinId) => new(element, pinId);
    public static ConnectionRef ToJunction(ElementId junction) => new(junction, null);
}
