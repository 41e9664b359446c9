/*
 * Wolf state that walks the wolf along its nav path one node at a time. path[0] is the current
 * target: the wolf runs toward it until within 10 units, snaps onto it and pops it, then checks
 * the next node. A sheep there starts Wolf_Attacksheep, any other occupier clears the path and
 * restarts the search, and an empty path ends the run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SheepState
{
	public class Wolf_Running : State<Wolf> {
		public Wolf_Running () {
			useIntermediate = false;
		}
		static public Wolf_Running Instance() { return new Wolf_Running();}
		
		
		/// <summary>
		/// Detour point used when the next free node lies on the same row or column;
		/// useIntermediate makes Execute run to it first.
		/// </summary>
		Vector3 intermediatePt;
		public bool useIntermediate;
		
		public override void Enter (Wolf s)
		{
			
		}
		
		public override void Execute (Wolf s)
		{
			List<NavGraphNode> path = s.GetNavPath();
			if ( path.Count == 0){
                // no more path,
                if (s.isLeaving)
                {
                    Game.Instance.RemoveWolf(s);
                    GameObject.Destroy(s.gameObject);
                    return;
                }

				s.GetFSM().ChangeState(Wolf_LookForSheep.Instance());
				return;
			}				
			
			NavGraphNode currentNode = path[0];


			// While the detour is active, the wolf runs to the detour point until within 10 units
			// before heading for path[0].
			if ( useIntermediate ){
				float dist = Vector3.Distance(intermediatePt, s.transform.position);
				if ( dist > 10.0f){
					s.StartRunning(intermediatePt);
				}else{
					useIntermediate = false;
				}
				
				return;
			}
			
			Vector3 pt = currentNode.transform.position;
			Vector3 pos = s.transform.position;
			pt.z = pos.z;
			float distance = Vector3.Distance(pt, pos);
			if ( distance > 10.0f){
				s.StartRunning(pt);
			}else{
				s.transform.position = pt;
				if ( path.Count > 1 ){
					path.RemoveAt(0);
					
					// check next node, if empty, move to it first before going in a straight line
					NavGraphNode nextNode = path[0];
					if ( null == nextNode.occupier ){
						if ( nextNode.transform.position.x == pt.x || nextNode.transform.position.y == pt.y){
							useIntermediate = true;
							if ( nextNode.transform.position.x == pt.x){
								// The detour sits halfway between the two nodes, offset 31.36 on
								// the other axis: going from (100, 200) to (100, 264) gives
								// (131.36, 232, 0).
								intermediatePt = new Vector3(pt.x+31.36f, (pt.y+nextNode.transform.position.y)*0.5f, 0);
							}else{
								intermediatePt = new Vector3((pt.x+nextNode.transform.position.x)*0.5f, pt.y+31.36f, 0.0f);
							}
						}else{
							useIntermediate = false;
						}
					}else if ( null != nextNode.occupier && null != nextNode.occupier.GetComponent< Sheep>()){
						s.GetFSM().ChangeState(Wolf_Attacksheep.Instance(nextNode.occupier));
					}else{
						path.Clear();
						s.GetFSM().ChangeState(Wolf_LookForSheep.Instance());
					}				
				}else{
					path.Clear();
                    // no more path
                    if (s.isLeaving)
                    {
                        Game.Instance.RemoveWolf(s);
                        return;
                    }
					s.GetFSM().ChangeState(Wolf_LookForSheep.Instance());
				}			
			}
		}
		
		public override void Exit (Wolf s)
		{
			
		}
		
		public override int GetStateType ()
		{
			return (int) State<Wolf>.StateType.Wolf_Running;
		}
	}
}
