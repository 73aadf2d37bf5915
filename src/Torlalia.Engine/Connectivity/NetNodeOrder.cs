using Torlalia.Core;

namespace Torlalia.Engine.Connectivity;

/// <summary>A stable ordering for connection-graph nodes: element id, then pin id.</summary>
internal sealed class NetNodeOrder : IComparer<NetNode>
{
    internal static readonly NetNodeOrder Instance = new();

    private NetNodeOrder()
    { }

    public int Compare(NetNode x, NetNode y)
    {
        // Ordinal comparison keeps the order independent of culture. Nodes with equal element ids
        // fall back to pin id, where ordinal comparison puts a null pin id before any string.
        int byElement = string.CompareOrdinal(x.ElementId.Value, y.ElementId.Value);
        return byElement != 0 ? byElement : string.CompareOrdinal(x.PinId, y.PinId);
    }
}
