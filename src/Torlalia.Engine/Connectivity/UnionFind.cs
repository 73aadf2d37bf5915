namespace Torlalia.Engine.Connectivity;

/// <summary>
/// Disjoint-set (union-find) structure over connection-graph nodes, with path
/// compression and union by size.
/// </summary>
internal sealed class UnionFind
{
    private readonly Dictionary<NetNode, int> _indices = new();
    private readonly List<NetNode> _nodes = new();
    private readonly List<int> _parent = new();
    private readonly List<int> _size = new();

    /// <summary>
    /// Registers <paramref name="node"/> (a singleton set when new) and
    /// returns its set index.
    /// </summary>
    internal int Add(NetNode node)
    {
        // Adding a node twice returns its first index, so Union can register nodes freely.
        if (_indices.TryGetValue(node, out int existing))
        {
            return existing;
        }

        int index = _nodes.Count;
        _indices[node] = index;
        _nodes.Add(node);
        _parent.Add(index);
        _size.Add(1);
        return index;
    }

    /// <summary>Merges the sets containing <paramref name="a"/> and <paramref name="b"/>, registering either when new.</summary>
    internal void Union(NetNode a, NetNode b)
    {
        int rootA = Find(Add(a));
        int rootB = Find(Add(b));
        if (rootA == rootB)
        {
            return;
        }

        // Union by size: the smaller tree hangs under the larger root, keeping trees shallow. With
        // sizes 3 and 5, the size 3 root is attached and the new root has size 8.
        if (_size[rootA] < _size[rootB])
        {
            (rootA, rootB) = (rootB, rootA);
        }

        _parent[rootB] = rootA;
        _size[rootA] += _size[rootB];
    }

    /// <summary>Groups the registered nodes by their set, in registration order.</summary>
    internal List<List<NetNode>> Components()
    {
        // Dictionary enumeration order follows insertion when nothing is removed, so groups come
        // out ordered by their first registered member and members stay in registration order.
        var groups = new Dictionary<int, List<NetNode>>();
        for (int index = 0; index < _nodes.Count; index++)
        {
            int root = Find(index);
            if (!groups.TryGetValue(root, out var members))
            {
                groups[root] = members = new List<NetNode>();
            }

            members.Add(_nodes[index]);
        }

        return groups.Values.ToList();
    }

    private int Find(int index)
    {
        int root = index;
        while (_parent[root] != root)
        {
            root = _parent[root];
        }

        // Second pass is path compression: every node on the walked path is pointed straight at
        // the root so later finds take one step.
        while (_parent[index] != root)
        {
            int next = _parent[index];
            _parent[index] = root;
            index = next;
        }

        return root;
    }
}
