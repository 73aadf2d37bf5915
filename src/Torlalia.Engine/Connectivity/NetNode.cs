using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Connectivity;

/// <summary>The kind of endpoint a <see cref="NetNode"/> denotes.</summary>
public enum NetNodeKind
{
    /// <summary>A pin of a symbol instance.</summary>
    Pin,

    /// <summary>A wire-only bridge point.</summary>
    Junction,

    /// <summary>The connectable end of a page-link arrow.</summary>
    PageLink,

    /// <summary>A wire.</summary>
    Wire
}

/// <summary>
/// Identifies one connectable point of the schematic graph: a pin of a symbol
/// instance, a junction, or a page-link arrow terminal.
/// </summary>
/// <param name="Kind">What kind of point this is.</param>
/// <param name="ElementId">The element carrying the point.</param>
/// <param name="PinId">
/// The symbol pin id for <see cref="NetNodeKind.Pin"/>; <see langword="null"/>
/// for junctions and page-link arrows.
/// </param>
public readonly record struct NetNode(NetNodeKind Kind, ElementId ElementId, string? PinId)
{
    /// <summary>Creates the node designating the pin <paramref name="pinId"/> of instance <paramref name="instanceId"/>.</summary>
    public static NetNode ForPin(ElementId instanceId, string pinId) =>
        new(NetNodeKind.Pin, instanceId, pinId);

    /// <summary>Creates the node designating <paramref name="pin"/>.</summary>
    public static NetNode ForPin(PinRef pin) => ForPin(pin.InstanceId, pin.PinId);

    /// <summary>Creates the node designating a junction.</summary>
    public static NetNode ForJunction(ElementId junctionId) =>
        new(NetNodeKind.Junction, junctionId, null);

    /// <summary>Creates the node designating a page-link arrow.</summary>
    public static NetNode ForPageLink(ElementId arrowId) =>
        new(NetNodeKind.PageLink, arrowId, null);

    /// <summary>Creates the node designating a wire.</summary>
    public static NetNode ForWire(ElementId wireId) => new(NetNodeKind.Wire, wireId, null);

    /// <summary>
    /// Converts a pin node back to its <see cref="PinRef"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when the node is not a pin.</exception>
    public PinRef AsPin()
    {
        // PinId is only guaranteed non-null for pin nodes, so the kind is checked before the
        // null-forgiving conversion below rather than trusting PinId.
        if (Kind != NetNodeKind.Pin)
        {
            // The message uses ToString, which for a non-pin node prints only the element id
            // because PinId is null.
            throw new InvalidOperationException($"Node {this} is a {Kind}, not a pin.");
        }

        // The null-forgiving operator rests on the factories: ForPin is the only one that sets
        // Kind to Pin and it always passes a pin id. A node built directly with the record
        // constructor can break this.
        return new PinRef(ElementId, PinId!);
    }

    /// <inheritdoc />
    public override string ToString() => PinId is not null ? $"{ElementId}:{PinId}" : ElementId.Value;
}
