/*
 * Idle wagging state that raises tireness every tick. It moves the dog to Dog_LookForFun after
 * DOG_IDLE_TO_BORED_TIME, or to Dog_Lying once tireness reaches DOG_LIE_DOWN_THRESHOLD.
 */
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_Idle : State<Dog> {

		/// <summary>
		/// Reset in Enter, so the boredom timer counts from the latest entry into Idle.
		/// </summary>
		ulong idleStartTime = 0;

		public Dog_Idle() {
		}

		public static Dog_Idle Instance() {
			return new Dog_Idle();
		}

		public override void Enter(Dog dog)
		{
			dog.ChangeAnimState(DogAnimState.DogState_Idle_Wag, false);
			idleStartTime = Game.Instance.GetAbsoluteMachineTime();

			dog.StopWalking();
		}
		
		public override void Execute(Dog dog)
		{
			ulong curTime = Game.Instance.GetAbsoluteMachineTime();
			if (curTime - idleStartTime > SheepConstants.DOG_IDLE_TO_BORED_TIME) {
				dog.GetFSM().ChangeState(Dog_LookForFun.Instance());
			}

            if (dog.tireness >= SheepConstants.DOG_LIE_DOWN_THRESHOLD) {
                dog.GetFSM().ChangeState(Dog_Lying.Instance());
            }

			// Each Execute adds 0.05 twice, 0.1 in all.
			dog.IncreaseTireness(0.05f);
            dog.IncreaseTireness(0.05f);
		}
		
		public override void Exit(Dog dog)
		{
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_Idle;
        }

	}

}//end namespaces
