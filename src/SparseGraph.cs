using System.Collections.Generic;

/// <summary>
/// The walk graph of the field: nodes and their links, searched breadth first. The caller's
/// blocks decide which node is the goal and which node may be entered from which.
/// </summary>
public class SparseGraph
{
    public delegate bool SearchBlock(NavGraphNode node);
    public delegate bool CanVisitBlock(NavGraphNode node, NavGraphNode from);

    // Where the last runaway search headed; for debugging only.
    public NavGraphNode debugDestNode;

    private Dictionary<NavGraphNode, List<NavGraphNode>> _links = new Dictionary<NavGraphNode, List<NavGraphNode>>();

    public void AddLink(NavGraphNode from, NavGraphNode to) {
        List<NavGraphNode> links;
        if (!_links.TryGetValue(from, out links))
            _links[from] = links = new List<NavGraphNode>();
        links.Add(to);
    }

    /// <summary>
    /// Fewest steps from start to the first node that check accepts; path runs start first, goal
    /// last, and is empty when nothing is found. The start is checked but never tested with
    /// canVisit. A node is entered only when canVisit(node, from) allows it; a node refused from
    /// one neighbour may still be entered from another.
    /// </summary>
    public bool Search_BFS(NavGraphNode start, out List<NavGraphNode> path, SearchBlock check, CanVisitBlock canVisit) {
        path = new List<NavGraphNode>();
        if (start == null)
            return false;
        Dictionary<NavGraphNode, NavGraphNode> cameFrom = new Dictionary<NavGraphNode, NavGraphNode>();
        Queue<NavGraphNode> open = new Queue<NavGraphNode>();
        cameFrom[start] = null;
        open.Enqueue(start);
        while (open.Count > 0) {
            NavGraphNode node = open.Dequeue();
            if (check(node)) {
                for (; node != null; node = cameFrom[node])
                    path.Insert(0, node);
                return true;
            }
            List<NavGraphNode> links;
            if (!_links.TryGetValue(node, out links))
                continue;
            foreach (NavGraphNode next in links) {
                if (!cameFrom.ContainsKey(next) && canVisit(next, node)) {
                    cameFrom[next] = node;
                    open.Enqueue(next);
                }
            }
        }
        return false;
    }
}

namespace syRandomWorld
{
    /// <summary>
    /// A graph node of the older search family (GraphSearch.cs); Data holds its GrassPatch.
    /// </summary>
    public class SparseGraphNode
    {
        public object Data;
    }

    /// <summary>
    /// Base of the older search family: _Check accepts a goal, _CanVisit allows a step.
    /// </summary>
    public class SparseGraphSearch
    {
        protected virtual bool _Check(SparseGraphNode node) { return false; }
        protected virtual bool _CanVisit(SparseGraphNode src_node, SparseGraphNode dst_node) { return true; }
    }
}
