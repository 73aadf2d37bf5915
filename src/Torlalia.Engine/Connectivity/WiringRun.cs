namespace Torlalia.Engine.Connectivity;

/// <summary>
/// A group of connection-graph nodes wired together, in path order.
/// </summary>
public sealed class WiringRun
{
    /// <param name="orderedNodes">The run's terminals, the path endpoints first.</param>
    internal WiringRun(IReadOnlyList<NetNode> orderedNodes)
    {
        Nodes = orderedNodes;
        // Throws when the list is empty, so a run must hold at least one node.
        Anchor = orderedNodes[0];
    }

    /// <summary>The run's terminals, the path endpoints first.</summary>
    public IReadOnlyList<NetNode> Nodes { get; }

    /// <summary>The first path endpoint (a stable reference point for the run).</summary>
    public NetNode Anchor { get; }

    /// <inheritdoc />
    public override string ToString() => $"run at {Anchor}: {Nodes.Count} node(s)";
}
