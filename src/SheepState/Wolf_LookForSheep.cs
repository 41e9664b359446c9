/*
 * Wolf state that, on Enter, runs a breadth-first search from the wolf's node, with
 * GraphSearch_Wolf deciding the goal and which nodes may be visited. A found path is copied to the
 * wolf, and the state switches to Wolf_Running.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SheepState
{
	public class Wolf_LookForSheep : State<Wolf> {
		public Wolf_LookForSheep () {
			
		}
		
		static public Wolf_LookForSheep Instance() { return new Wolf_LookForSheep();}
		
		public override void Enter (Wolf s)
		{
			GraphSearch_Wolf alg = new GraphSearch_Wolf();
			SPathing source = Grass.Instance.Pathing;
			NavGraphNode start = source.FindNodeAt(new Vector2(s.transform.position.x, s.transform.position.y));
			
			List<NavGraphNode> path;
			bool hasFound = Grass.Instance.Pathing.Search_BFS(start, out path,
                new SparseGraph.SearchBlock(alg.Check),
                new SparseGraph.CanVisitBlock(alg.CanVisit));
            
			if ( hasFound ){ // no need to clear and set path if no path is found, current path still stands valid
				List<NavGraphNode> _path = new List<NavGraphNode>(path);
				s.SetNavPath(_path);
				
				s.GetFSM().ChangeState(Wolf_Running.Instance());
			}
		}
		
		public override void Execute (Wolf s)
		{			
			// While this state holds, each update calls Runaway on the wolf.
			s.Runaway();
		}
		
		public override void Exit (Wolf s)
		{
			
		}
		
		public override int GetStateType ()
		{
			return (int) State<Wolf>.StateType.Wolf_LookForSheep;
		}
	}
}
