/*
 * Grass-patch rules for a sparse graph search: GraphSearch_BasicWalk decides which steps are
 * walkable, and GraphSearch_Food adds a goal test for grass that can be eaten and is free.
 */
using UnityEngine;
using syRandomWorld;

///
/// Specialized search of connected nodes for finding sheep data, or empty grass data
///
public class GraphSearch_BasicWalk : SparseGraphSearch
{
    protected Grass grass_;

    public GraphSearch_BasicWalk(Grass grass) {
        grass_ = grass;
    }

    //do not escape from edged...
    protected override bool _CanVisit(SparseGraphNode src_node, SparseGraphNode dst_node) {
        // A step needs a free source patch, and a diagonal step is refused when both corner
        // patches are held by occupants that are not sheep. For a straight step from (0, 0) to (0,
        // 10), the corners are the two patches themselves, so a free source passes.
        GrassPatch s1 = (GrassPatch)src_node.Data;
        GrassPatch d1 = (GrassPatch)dst_node.Data;

        if (null == s1.Occupier) {
            Vector2 pt1 = new Vector2(s1.position_.x, d1.position_.y);
            Vector2 pt2 = new Vector2(d1.position_.x, s1.position_.y);

            GrassPatch p1 = grass_.FindGrassPatchAt(pt1);
            GrassPatch p2 = grass_.FindGrassPatchAt(pt2);

            if (null != p1.Occupier && null != p2.Occupier) {
                if (!p1.Occupier.IsSheep && !p2.Occupier.IsSheep) {
                    return false;
                }
            }
            return true;
        }
        return false;        
    }

}

//-----------------------BFS for food grass----------------------//
public class GraphSearch_Food : GraphSearch_BasicWalk
{
    public GraphSearch_Food(Grass grass) : base(grass) {}
    
    /// <summary>
    /// Patches with zero health or an occupier are never goals.
    /// </summary>
    protected override bool _Check(SparseGraphNode node) {
        GrassPatch p = (GrassPatch)node.Data;
        if (0 < p.Health && null == p.Occupier) {
            return true;
        }
        return false;
    }
}
