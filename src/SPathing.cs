using UnityEngine;

/// <summary>
/// Pathing of the field, on the Grass object: one NavGraphNode at the centre of each of the 32x32
/// playfield patches, linked to its 8 neighbours. It keeps who stands where; searches run on the
/// graph with the caller's rules, and placement asks it for free ground.
/// </summary>
public class SPathing : MonoBehaviour
{
    const int N = Grass.NUM_PLAYFIELD_TILES;
    const float TILE = Grass.TILE_WIDTH;

    private SparseGraph _graph;
    private NavGraphNode[] _nodes;   // [x * N + y]

    /// <summary>
    /// Binds the nodes to the current patches and forgets every occupant. The nodes and their links
    /// are made once and kept across rebuilds of the field.
    /// </summary>
    public void Init(Grass grass) {
        if (null == _nodes) {
            _nodes = new NavGraphNode[N * N];
            _graph = new SparseGraph();
            for (int i = 0; i < _nodes.Length; ++i) {
                GameObject go = new GameObject("NavGraphNode");
                go.AddComponent<MeshRenderer>();
                _nodes[i] = go.AddComponent<NavGraphNode>();
            }
            // Straight steps first, then diagonal ones.
            int[] dx = { 1, -1, 0, 0, 1, 1, -1, -1 };
            int[] dy = { 0, 0, 1, -1, 1, -1, 1, -1 };
            for (int x = 0; x < N; ++x)
                for (int y = 0; y < N; ++y)
                    for (int d = 0; d < 8; ++d)
                        if (x + dx[d] >= 0 && x + dx[d] < N && y + dy[d] >= 0 && y + dy[d] < N)
                            _graph.AddLink(_nodes[x * N + y], _nodes[(x + dx[d]) * N + y + dy[d]]);
        }
        for (int x = 0; x < N; ++x) {
            for (int y = 0; y < N; ++y) {
                NavGraphNode node = _nodes[x * N + y];
                GrassPatch patch = grass.GetPatchAtPlayfieldIndex(x, y);
                node.transform.position = patch.transform.position;
                node.grassPatch = patch;
                node.occupier = null;
                node.mushroom = 0;
                patch.Node = node;
            }
        }
    }

    public SparseGraph GetGraph() {
        return _graph;
    }

    static int _Index(float v) {
        return Mathf.Clamp(Mathf.FloorToInt(v / TILE), 0, N - 1);
    }

    /// <summary>
    /// The node of the tile holding p; points off the field get the nearest edge node.
    /// </summary>
    public NavGraphNode FindNodeAt(Vector2 p) {
        return _nodes[_Index(p.x) * N + _Index(p.y)];
    }

    public bool Search_BFS(NavGraphNode start, out System.Collections.Generic.List<NavGraphNode> path, SparseGraph.SearchBlock check, SparseGraph.CanVisitBlock canVisit) {
        return _graph.Search_BFS(start, out path, check, canVisit);
    }

    /// <summary>
    /// An animal holds one node at a time: its old claim is dropped, and the node at pos is taken
    /// unless something else already holds it.
    /// </summary>
    public void InsertSheep(GameObject sheep, Vector2 pos) {
        _Remove(sheep);
        NavGraphNode node = FindNodeAt(pos);
        if (null == node.occupier)
            node.occupier = sheep;
    }

    public void InsertAnimal(GameObject animal, Vector2 pos) {
        InsertSheep(animal, pos);
    }

    /// <summary>
    /// A decoration, bale or item takes the nodes under its collider; a mushroom takes none, it
    /// only marks its node for the sheep that graze there.
    /// </summary>
    public void InsertItem(GameObject obj, Vector3 pos) {
        GameEntity entity = obj.GetComponent<GameEntity>();
        if (null != entity && entity.IsMushroom)
            FindNodeAt(pos).mushroom = entity.uid;
        else
            _Occupy(obj, obj.GetComponent<BoxCollider2D>(), pos);
    }

    /// <summary>
    /// A building takes the nodes under its collider placed at pos. An unknown building (null)
    /// takes nothing.
    /// </summary>
    public void InsertBuilding(Building building, Vector3 pos) {
        if (null != building)
            _Occupy(building.gameObject, building.GetComponent<BoxCollider2D>(), pos);
    }

    // Animals write their claims straight into the nodes as they walk, so every node is scanned.
    void _Remove(GameObject obj) {
        foreach (NavGraphNode node in _nodes) {
            if (node.occupier == obj)
                node.occupier = null;
        }
    }

    public void RemoveSheep(GameObject sheep) {
        _Remove(sheep);
    }

    public void RemoveAnimal(GameObject animal) {
        _Remove(animal);
    }

    public void RemoveObject(GameObject obj) {
        _Remove(obj);
        GameEntity entity = obj.GetComponent<GameEntity>();
        if (null != entity && entity.IsMushroom) {
            foreach (NavGraphNode node in _nodes) {
                if (node.mushroom == entity.uid)
                    node.mushroom = 0;
            }
        }
    }

    /// <summary>
    /// True when the collider lies wholly on the field and every node under it, and the one under
    /// its centre, is free or held by the collider's own object (or by one since destroyed).
    /// </summary>
    public bool IsPlacementValid(BoxCollider2D c) {
        Vector2 min, max;
        _Footprint(c, c.transform.position, out min, out max);
        if (min.x < 0 || min.y < 0 || max.x > Grass.kWORLDSIZE || max.y > Grass.kWORLDSIZE)
            return false;
        bool free = true;
        _ForNodesUnder(min, max, node => free &= (null == node.occupier || node.occupier == c.gameObject));
        return free;
    }

    void _Occupy(GameObject obj, BoxCollider2D c, Vector3 pos) {
        if (null == c) {
            FindNodeAt(pos).occupier = obj;
            return;
        }
        Vector2 min, max;
        _Footprint(c, pos, out min, out max);
        _ForNodesUnder(min, max, node => node.occupier = obj);
    }

    // The collider's world box, moved as if its object stood at pos.
    static void _Footprint(BoxCollider2D c, Vector3 pos, out Vector2 min, out Vector2 max) {
        Vector3 shift = pos - c.transform.position;
        min = c.bounds.min + shift;
        max = c.bounds.max + shift;
    }

    // Every node whose centre lies in the box, and the node under the box's centre.
    void _ForNodesUnder(Vector2 min, Vector2 max, System.Action<NavGraphNode> act) {
        for (int x = _Index(min.x); x <= _Index(max.x); ++x) {
            for (int y = _Index(min.y); y <= _Index(max.y); ++y) {
                Vector3 p = _nodes[x * N + y].transform.position;
                if (p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y)
                    act(_nodes[x * N + y]);
            }
        }
        act(FindNodeAt((min + max) / 2f));
    }
}
