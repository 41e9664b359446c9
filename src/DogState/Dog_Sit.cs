/*
 * Sitting state that builds tireness and hunger each tick and switches to Dog_Lying at
 * DOG_LIE_DOWN_THRESHOLD; otherwise the dog scratches now and then.
 */
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_Sit : State<Dog> {
		
		public Dog_Sit() {
		}

		public static Dog_Sit Instance() {
			return new Dog_Sit();
		}

		public override void Enter(Dog entity)
		{
			// Re-entering from Sit itself scratches at once.
			if (entity.GetFSM().PreviousState() != null && 
				entity.GetFSM().PreviousState().GetStateType() == (int)DogStateEnum.DogStateType_Sitting) {
				entity.Scratch();
			}

			entity.ChangeAnimState(DogAnimState.DogState_Sitting, false);
		}
		
		public override void Execute(Dog entity)
		{
			entity.IncreaseTireness(SheepConstants.DOG_TIRENESS_INCREASE_SIT);
			entity.IncreaseHunger(0.05f);

			// On the tick the threshold is met, lying down takes the place of any scratch.
			if (entity.tireness >= SheepConstants.DOG_LIE_DOWN_THRESHOLD) {
				entity.GetFSM().ChangeState(Dog_Lying.Instance());
			}
			else {
				// Random.Range(0, 100) on ints yields 0 to 99, so a scratch has a one-in-100
				// chance each tick.
				if (Random.Range(0, 100) == 50) {
					entity.Scratch();
				}
			}
		}
		
		public override void Exit(Dog entity)
		{
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_Sitting;
        }
	}

}//end namespaces
