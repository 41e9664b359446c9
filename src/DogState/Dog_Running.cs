/*
 * Moves the dog along its nav path one node at a time, taking the head of the list as the current
 * target. Each tick adds running tireness and hunger and walks toward the target until within 5
 * units. The dog then snaps onto the node, drops it and claims the next node. Straight horizontal
 * or vertical steps detour through a side waypoint. A finished, empty or blocked path hands off to
 * Dog_Arrive, a tired fun run to Dog_Lying, and a sheep blocking a wolf chase to Dog_GuardSheep.
 */
using System.Collections.Generic;
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_Running : State<Dog>	{

		//able to use intermediate waypoint
		private bool changedGoal = false;
		/// <summary>
		/// useIntermediate and intermediatePt persist between Execute calls on this instance; each
		/// Instance() call starts them cleared.
		/// </summary>
		private bool useIntermediate = false;
		private Vector3 intermediatePt = new Vector3();

		public static Dog_Running Instance() {
			return new Dog_Running();
		}

		public override void Enter(Dog dog)
		{
			dog.ChangeAnimState(DogAnimState.DogState_Running, false);
		}
		
		public override void Execute(Dog dog)
		{
			// Reset every tick; once this tick has already switched to Dog_Lying, it makes the
			// code skip the path handling.
			changedGoal = false;

			dog.IncreaseTireness(SheepConstants.DOG_TIRENESS_INCREASE_RUN);
			dog.IncreaseHunger(SheepConstants.DOG_HUNGER_INCREASE_RUN);

			if (dog.goal == DogGoal.DogGoal_Fun && dog.tireness > SheepConstants.DOG_LIE_DOWN_THRESHOLD) {
				changedGoal = true;

				dog.GetFSM().ChangeState(Dog_Lying.Instance());
			}

			if (!changedGoal) {
				List<NavGraphNode> navpath = dog.GetNavPath();

				if (navpath.Count == 0) { //need to find new patch
					dog.GetFSM().ChangeState(Dog_Arrive.Instance());
				}
				else {
					NavGraphNode nav = navpath[0];

					if (useIntermediate) { //use intermediate destination
						Vector3 dest = intermediatePt;
						Vector3 curpos = dog.transform.position;

						dest.z = 0;
						curpos.z = 0;

						// Coming within 5 units ends the detour, and the next tick aims at the
						// node itself.
						if (5f < Vector3.Distance(dest, curpos)) {
							Vector3 direction = dest - curpos;
							direction.Normalize();

							dog.StartWalking(direction, dest);

						}
						else {
							useIntermediate = false;
						}
					}
					else { //chase after sheep with target
						Vector3 dest = nav.transform.position;
						Vector3 curpos = dog.transform.position;

						dest.z = 0;
						curpos.z = 0;

						if (5f < Vector3.Distance(dest, curpos)) {
							Vector3 direction = dest - curpos;
							direction.Normalize();

							dog.StartWalking(direction, dest);
						}
						else {
							// Only x and y snap to the node; z keeps the dog's own depth.
							dog.transform.position = new Vector3(dest.x, dest.y, dog.transform.position.z);

							if (navpath.Count > 1) {
								navpath.RemoveAt(0);

								NavGraphNode nextNode = navpath[0];
								if (null == nextNode.occupier || dog.gameObject == nextNode.occupier) {
									//search dog's pathing
									Grass.Instance.Pathing.RemoveAnimal(dog.gameObject);

									nextNode.occupier = dog.gameObject;

									// Exact equality on one axis means a straight step. For
									// example, from (0, 0) to (0, 100) the x is shared, so the
									// waypoint is (31.36, 50, 0), beside the midpoint.
									if (nextNode.transform.position.x == dest.x || nextNode.transform.position.y == dest.y)
									{
										useIntermediate = true;
										if (nextNode.transform.position.x == dest.x) {
											intermediatePt = new Vector3(dest.x + 31.36f, (dest.y + nextNode.transform.position.y) * 0.5f, 0);
										}
										else {
											intermediatePt = new Vector3((dest.x + nextNode.transform.position.x) * 0.5f, dest.y + 31.36f, 0);
										}
									}
									else {
										useIntermediate = false;
									}
								}
								else {
									//have problem.. can stall dog.. there can be dead lock.. path to another farm patch instead.
									if (dog.goal == DogGoal.DogGoal_Wolf) {
										// Under a wolf goal, an occupier that is not a sheep
										// changes nothing here, and the blocked node stays at the
										// head of the path.
										if (null != nextNode.occupier && null != nextNode.occupier.GetComponent<Sheep>()) {
											dog.GetFSM().ChangeState(Dog_GuardSheep.Instance(nextNode.occupier.GetComponent<Sheep>()));
										}
									}
									else {
										Vector3 dir = nextNode.transform.position - curpos;
										dir.z = 0;
										dir.Normalize();

										navpath.Clear();

										dog.StartWalking(dir, nextNode.transform.position);
										dog.GetFSM().ChangeState(Dog_Arrive.Instance());
									}
								}
							}
							else {
								navpath.Clear();
								dog.GetFSM().ChangeState(Dog_Arrive.Instance());
							}
						}
					}
				}
			}
		}
		
		public override void Exit(Dog dog)
		{
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_Running;
        }

	}

}//end namespaces
