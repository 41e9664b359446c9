/*
 * Wolf state that, on Enter, searches for a path from the wolf's node back to
 * Wolf.GetStartingPosition using GraphSearch_DestPt. A found path goes to the wolf, its nodes are
 * tinted green, and the wolf switches to Wolf_Running. With no path, a leaving wolf is removed and
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using SheepState;

namespace SheepState
{
	public class Wolf_Runaway : State<Wolf> {
		public Wolf_Runaway () {

		}
		static public Wolf_Runaway Instance() { return new Wolf_Runaway();}
		
		public override void Enter (Wolf s)
		{
			Vector3 startLoc = Wolf.GetStartingPosition();
			NavGraphNode destNode = Grass.Instance.Pathing.FindNodeAt(new Vector2(startLoc.x, startLoc.y));
			NavGraphNode start = Grass.Instance.pathing.FindNodeAt(new Vector2(s.transform.position.x, s.transform.position.y));
            
			// The destination node is also stored on the graph's debugDestNode.
			Grass.Instance.Pathing.GetGraph().debugDestNode = destNode;
			
			GraphSearch_DestPt alg = new GraphSearch_DestPt(destNode);
			List<NavGraphNode> path;
			bool hasFound = Grass.Instance.Pathing.Search_BFS(start, out path,
                new SparseGraph.SearchBlock(alg.Check),
                new SparseGraph.CanVisitBlock(alg.CanVisit));            

			if ( hasFound ){
				List<NavGraphNode> _path = new List<NavGraphNode>(path);				
				s.SetNavPath(_path);
                foreach (NavGraphNode nd in _path){
                    // Each path node must have a MeshRenderer.
                    nd.GetComponent<MeshRenderer>().material.color = Color.green;
                }
				s.GetFSM().ChangeState(Wolf_Running.Instance());
			}else{
                // no need to runaway
                if (s.isLeaving)
                {
                    Game.Instance.RemoveWolf(s);
                    GameObject.Destroy(s.gameObject);
                    return;
                }
			}
		}
		
		public override void Execute (Wolf s)
		{			
			// Each update swaps in a fresh instance, so Enter repeats the search while this state
			// holds.
			s.GetFSM().ChangeState(Instance());
		}
		
		public override void Exit (Wolf s)
		{
			
		}
		
		public override int GetStateType ()
		{
			return (int)  State<Wolf>.StateType.Wolf_Runaway;
		}
	}
}
