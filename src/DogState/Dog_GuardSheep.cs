/*
 * Keeps the dog standing beside one sheep for a fixed time. Enter registers the dog as that
 * sheep's guardian and records the start time, Execute returns to Idle once DOG_GUARD_TIMEOUT has
 * passed, and Exit removes the guardian link.
 */
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_GuardSheep : State<Dog> {

        public Sheep target;
        /// <summary>
        /// Set in Enter from GetAbsoluteMachineTime, and Execute measures the time passed against
        /// it.
        /// </summary>
        public ulong statusStartTime;

        public Dog_GuardSheep(Sheep s) {
            target = s;
        }

        public static Dog_GuardSheep Instance(Sheep target) {
			return new Dog_GuardSheep(target);
		}

		public override void Enter(Dog entity)
		{
            entity.StopWalking();

            statusStartTime = Game.Instance.GetAbsoluteMachineTime();

            entity.ChangeAnimState(DogAnimState.DogState_Idle, false);

            if (null != target) {
                target.SetGuardian(entity);
            }
		}
		
		public override void Execute(Dog entity)
		{
            ulong curTime = Game.Instance.GetAbsoluteMachineTime();
            if (curTime - statusStartTime > SheepConstants.DOG_GUARD_TIMEOUT) {
                entity.GetFSM().ChangeState(Dog_Idle.Instance());
            }
		}
		
		public override void Exit(Dog entity)
		{
            target.RemoveGuardian();
		}

        public override int GetStateType() {
            return 12;//DogState_GuardSheep;
        }
	}

}//end namespaces
