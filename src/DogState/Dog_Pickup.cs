/*
 * Holds the dog while it is picked up, with a wagging animation at double speed that Exit sets
 * back to normal speed.
 */
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_Pickup : State<Dog> {

		public Dog_Pickup() {
		}

		public static Dog_Pickup Instance() {
			return new Dog_Pickup();
		}

		public override void Enter(Dog entity)
		{
			entity.StopWalking();

			entity.ChangeAnimState(DogAnimState.DogState_Idle_Wag, false);
			entity.GetComponent<Animator>().speed = 2f;

			Grass.Instance.Pathing.RemoveAnimal(entity.gameObject);
		}
		
		/// <summary>
		/// Execute does nothing, so only an outside ChangeState ends this state.
		/// </summary>
		public override void Execute(Dog entity)
		{
		}
		
		public override void Exit(Dog entity)
		{
			entity.GetComponent<Animator>().speed = 1f;
		}

        public override int GetStateType() {
		    return (int)DogStateEnum.DogStateType_Pickup;
		}
	}

}//end namespaces
