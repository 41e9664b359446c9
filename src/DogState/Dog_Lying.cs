/*
 * Resting state: while tireness is above DOG_GET_UP_THRESHOLD it drops by
 * DOG_TIRENESS_REDUCED_WHILE_LYING_DOWN each tick, and after that the dog returns to Idle.
 * Nightfall sends it to Sleeping.
 */
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_Lying : State<Dog> {

		public Dog_Lying() {
		}

		public static Dog_Lying Instance() {
			return new Dog_Lying();
		}

		public override void Enter(Dog dog)
		{
			dog.ChangeAnimState(DogAnimState.DogState_Lying, false);

			dog.StopWalking();
		}
		
		public override void Execute(Dog dog)
		{
			if (Weather.Instance.IsNight()) { //go to sleep if notice that it is night
				dog.GetFSM().ChangeState(Dog_Sleeping.Instance());
			}

			// A tireness equal to the threshold already counts as rested.
			if (dog.tireness > SheepConstants.DOG_GET_UP_THRESHOLD) { //keep lying down
				dog.IncreaseTireness(-SheepConstants.DOG_TIRENESS_REDUCED_WHILE_LYING_DOWN);
			}
			else {
				dog.GetFSM().ChangeState(Dog_Idle.Instance());
			}
		}
		
		public override void Exit(Dog dog)
		{
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_Lying;
        }
	}

}//end namespaces
