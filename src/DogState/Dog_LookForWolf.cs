/*
 * Sends the dog toward the spot a wolf is heading for. Enter takes the first wolf in
 * Game.Instance._wolves and uses the last node of that wolf's nav path as the target. It then runs
 * a breadth-first search from the dog's node with GraphSearch_DogWolf. A found route sets goal
 * DogGoal_Wolf and switches to Dog_Running; otherwise the dog goes Idle, with a HUD message when
 * there is no wolf or the route is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using SheepState;

namespace DogState {
    public class GraphSearch_DogWolf : SheepState.GraphSearch_BasicWalk {
        public GameObject dog;
        public NavGraphNode targetNode;

        public GraphSearch_DogWolf(GameObject s, NavGraphNode n) {
            dog = s;
            targetNode = n;
        }

        /// <summary>
        /// Matches only the one target node, compared by reference.
        /// </summary>
        public override bool Check(NavGraphNode node) {
            bool check = false;
            
            if (node == targetNode) {
                check = true;
            }
            
            return check;
        }

        /// <summary>
        /// Nodes held by sheep stay passable; during the run, Dog_Running turns a step blocked by a
        /// sheep under DogGoal_Wolf into Dog_GuardSheep.
        /// </summary>
        public override bool CanVisit(NavGraphNode node, NavGraphNode from) { 
            bool canvisit = false;

            //wolves should be in different pathing
            if (null != node.occupier && null != node.occupier.GetComponent<Sheep>()) {
                canvisit = true;
            }
            
            canvisit = canvisit || base.CanVisit(node, from);
            
            return canvisit;
        }
    }

	public class Dog_LookForWolf : State<Dog> {
		
		public Dog_LookForWolf() {
		}

		public static Dog_LookForWolf Instance() {
			return new Dog_LookForWolf();
		}

		public override void Enter(Dog entity)
		{
            List<GameObject> wolves = Game.Instance._wolves;
            if (wolves.Count > 0) {
                GameObject wolf = wolves[0];
                Wolf w = wolf.GetComponent<Wolf>();

                List<NavGraphNode> wpath = w.GetNavPath();
                // The final entry of the wolf's own path is its destination, so the dog aims for
                // where the wolf is going.
                NavGraphNode target = wpath[wpath.Count - 1];

                GraphSearch_DogWolf gs = new GraphSearch_DogWolf(entity.gameObject, target);

                List<NavGraphNode> newpath;
                
                SPathing pathing = Grass.Instance.Pathing;
                NavGraphNode srcNode = pathing.FindNodeAt(new Vector2(entity.transform.position.x, entity.transform.position.y));
                
                bool success = Grass.Instance.Pathing.Search_BFS(srcNode, out newpath, gs.Check, gs.CanVisit);
                if (success) {
                    List<NavGraphNode> route = new List<NavGraphNode>(newpath);

                    if (route.Count > 0) {
                        entity.goal = DogGoal.DogGoal_Wolf;
                        entity.SetNavPath(route);
                        entity.GetFSM().ChangeState(Dog_Running.Instance());
                    }
                    else {
                        entity.goal = DogGoal.DogGoal_None;
                        entity.GetFSM().ChangeState(Dog_Idle.Instance());
                        
                        string message = entity._name + " couldn't find any wolves on your farm.";
                        HUD.Instance.DisplayMessage(message);                    
                    }
                }
            }
            else {
                // With no wolves the goal is left unchanged, unlike the empty-route branch, which
                // resets it to DogGoal_None.
                string message = entity._name + " couldn't find any wolves on your farm.";
                HUD.Instance.DisplayMessage(message);
                entity.GetFSM().ChangeState(Dog_Idle.Instance());
            }
		}
		
		/// <summary>
		/// Moves to Idle whenever Enter has left the FSM here, as after a failed search.
		/// </summary>
		public override void Execute(Dog entity)
		{
            entity.GetFSM().ChangeState(Dog_Idle.Instance());
		}
		
		public override void Exit(Dog entity)
		{
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_LookForWolf;
        }
	}

}//end namespaces
