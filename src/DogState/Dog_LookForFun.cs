/*
 * Finds the nearest playmate for a bored dog and sends it running there. GraphSearch_DogFun
 * supplies the goal test and the passability rule for a breadth-first search over the pathing
 * graph, starting at the node under the dog. A found route sets goal DogGoal_Fun and hands the
 * path to Dog_Running, and an empty route sends the dog to Sit.
 */
using System.Collections.Generic;
using UnityEngine;
using SheepState;

namespace DogState {
    public class GraphSearch_DogFun : SheepState.GraphSearch_BasicWalk {
        public GameObject dog;
        
        public GraphSearch_DogFun(GameObject s) {
            dog = s;
        }

        /// <summary>
        /// A node is a goal when its occupier is a sheep or another dog that is not inside a
        /// building; the searching dog itself never counts.
        /// </summary>
        public override bool Check(NavGraphNode node) {
            bool check = false;
            
            if (null != node.occupier) {
                if (null != node.occupier.GetComponent<Dog>()
                    || null != node.occupier.GetComponent<Sheep>())
                {
                    if (null != node.occupier.GetComponent<Sheep>()) {
                        Sheep s = node.occupier.GetComponent<Sheep>();
                        
                        if (!s.isInBuilding) {
                            check = true;
                        }
                    }
                    else if (null != node.occupier.GetComponent<Dog>()) {
                        Dog d = node.occupier.GetComponent<Dog>();
                        
                        if (!d.isInBuilding && d.gameObject != dog) {
                            check = true;
                        }
                    }
                }
            }

            return check;
        }

        /// <summary>
        /// Nodes held by a sheep or a dog are always passable, so the search can reach them as
        /// goals; all other nodes follow the base rule.
        /// </summary>
        public override bool CanVisit(NavGraphNode node, NavGraphNode from) { 
            bool canvisit = false;

            if (null != node.occupier) {
                if (null != node.occupier.GetComponent<Sheep>()
                    || null != node.occupier.GetComponent<Dog>()) {

                    canvisit = true;
                }
            }
            
            canvisit = canvisit || base.CanVisit(node, from);

            return canvisit;
        }
    }

	public class Dog_LookForFun : State<Dog> {
		
		public Dog_LookForFun() {
		}

		public static Dog_LookForFun Instance() {
			return new Dog_LookForFun();
		}

		public override void Enter(Dog entity)
		{
            GraphSearch_DogFun gs = new GraphSearch_DogFun(entity.gameObject);
            List<NavGraphNode> newpath;
            
            SPathing pathing = Grass.Instance.Pathing;
            NavGraphNode srcNode = pathing.FindNodeAt(new Vector2(entity.transform.position.x, entity.transform.position.y));
            
            bool success = Grass.Instance.Pathing.Search_BFS(srcNode, out newpath, gs.Check, gs.CanVisit);
            if (success) {
                // Copying newpath gives SetNavPath a list separate from the one the search
                // returned.
                List<NavGraphNode> route = new List<NavGraphNode>(newpath);

                if (route.Count > 0) {
                    entity.goal = DogGoal.DogGoal_Fun;
                    entity.SetNavPath(route);
                    entity.GetFSM().ChangeState(Dog_Running.Instance());
                }
                else {
                    entity.goal = DogGoal.DogGoal_None;
                    entity.GetFSM().ChangeState(Dog_Sit.Instance());
                }
            }
		}
		
		/// <summary>
		/// When Enter has left the FSM in this state, as after a failed search, this moves the dog
		/// to Sit.
		/// </summary>
		public override void Execute(Dog entity)
		{
            entity.GetFSM().ChangeState(Dog_Sit.Instance());
		}
		
		public override void Exit(Dog entity)
		{
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_LookForFun;
        }

	}

}//end namespaces
