/*
 * Searches breadth-first from the dog's node for the nearest sheep outside a building and starts
 * the dog running toward it with goal DogGoal_Sheep. GraphSearch_Dog gives the goal test and lets
 * the search pass through nodes held by sheep. When no sheep is found, the dog sits and the HUD
 * shows a message naming the dog.
 */
using System.Collections.Generic;
using UnityEngine;
using SheepState;

namespace DogState {
    public class GraphSearch_Dog : SheepState.GraphSearch_BasicWalk {
        public GameObject dog;

        public GraphSearch_Dog(GameObject s) {
            dog = s;
        }

        /// <summary>
        /// Only a sheep that is not in a building is a goal; dogs and empty nodes are not.
        /// </summary>
        public override bool Check(NavGraphNode node) {
            bool check = false;

            if (null != node.occupier && null != node.occupier.GetComponent<Sheep>()) {
                Sheep s = node.occupier.GetComponent<Sheep>();
                
                if (!s.isInBuilding) {
                    check = true;
                }
            }

            return check;
        }

        /// <summary>
        /// Nodes held by sheep are passable so a sheep can be reached; other nodes defer to the
        /// base rule.
        /// </summary>
        public override bool CanVisit(NavGraphNode node, NavGraphNode from) { 
            bool canvisit = false;

            if (null != node.occupier && null != node.occupier.GetComponent<Sheep>()) {
                canvisit = true;
            }
            
            canvisit = canvisit || base.CanVisit(node, from);
                
            return canvisit;
        }
    }

	public class Dog_LookForLonelySheep : State<Dog> {
		
		public Dog_LookForLonelySheep() {
		}

		public static Dog_LookForLonelySheep Instance() {
			return new Dog_LookForLonelySheep();
		}

		public override void Enter(Dog entity)
		{
            GraphSearch_Dog gs = new GraphSearch_Dog(entity.gameObject);
            List<NavGraphNode> newpath;

            SPathing pathing = Grass.Instance.Pathing;
            NavGraphNode srcNode = pathing.FindNodeAt(new Vector2(entity.transform.position.x, entity.transform.position.y));

            bool success = Grass.Instance.Pathing.Search_BFS(srcNode, out newpath, gs.Check, gs.CanVisit);
            if (success) {
                // Unlike Dog_LookForFun, this sets the route even when it is empty; Dog_Running
                // then finds no node and changes to Dog_Arrive.
                List<NavGraphNode> route = new List<NavGraphNode>(newpath);
                entity.SetNavPath(route);
                entity.goal = DogGoal.DogGoal_Sheep;

                entity.GetFSM().ChangeState(Dog_Running.Instance());
            }
            else {
                entity.goal = DogGoal.DogGoal_None;

                entity.GetFSM().ChangeState(Dog_Sit.Instance());

                string message = entity._name + " couldn't find any sheep on your farm.";
                HUD.Instance.DisplayMessage(message);                    
            }
		}
		
		/// <summary>
		/// Moves to Sit whenever Enter has left the FSM in this state.
		/// </summary>
		public override void Execute(Dog entity)
		{
            entity.GetFSM().ChangeState(Dog_Sit.Instance());
		}
		
		public override void Exit(Dog entity)
		{
		}

        public override int GetStateType() {
		    return (int)DogStateEnum.DogStateType_LookForSheep;
		}
	}

}//end namespaces
