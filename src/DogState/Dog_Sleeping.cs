/*
 * Sleep state that lowers tireness by DOG_TIRENESS_REDUCED_WHILE_SLEEPING each tick until it is at
 * or below DOG_RESTED_THRESHOLD, then wakes the dog to Idle.
 */
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_Sleeping : State<Dog> {

		public Dog_Sleeping() {
		}

		public static Dog_Sleeping Instance() {
			return new Dog_Sleeping();
		}

		public override void Enter(Dog dog)
		{
			dog.ChangeAnimState(DogAnimState.DogState_Sleeping, false);
			dog.ShowEmoticon(SheepEmo.SheepEmo_Sleepy);

			dog.StopWalking();
		}
		
		public override void Execute(Dog dog)
		{
			if (dog.tireness > SheepConstants.DOG_RESTED_THRESHOLD) {
				dog.IncreaseTireness(-SheepConstants.DOG_TIRENESS_REDUCED_WHILE_SLEEPING);
			}
			else {
				dog.GetFSM().ChangeState(Dog_Idle.Instance());
			}
		}
		
		public override void Exit(Dog dog)
		{
			// Clears the sleepy emoticon shown in Enter, whatever state comes next.
			dog.ShowEmoticon(SheepEmo.SheepEmo_None);
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_Sleeping;
        }
	}

}//end namespaces
