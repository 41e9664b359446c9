/*
 * Ends a run: Enter stops the dog, and Execute picks the next state from its goal. No goal leads
 * to Sit, wolf and fun goals lead to Idle, and the sleep goal leads to Sleeping.
 */
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_Arrive : State<Dog> {

		public Dog_Arrive() {
		}

		public static Dog_Arrive Instance() {
			return new Dog_Arrive();
		}

		public override void Enter(Dog entity)
		{
			entity.StopWalking();
		}
		
		/// <summary>
		/// Any other goal, such as the DogGoal_Sheep set by Dog_LookForLonelySheep, matches no
		/// branch, so the FSM stays here on that tick.
		/// </summary>
		public override void Execute(Dog entity)
		{
			if (entity.goal == DogGoal.DogGoal_None) {
				entity.GetFSM().ChangeState(Dog_Sit.Instance());
			}
			else if (entity.goal == DogGoal.DogGoal_Wolf) {
				entity.GetFSM().ChangeState(Dog_Idle.Instance());
			}
			else if (entity.goal == DogGoal.DogGoal_Sleep) {
				entity.GetFSM().ChangeState(Dog_Sleeping.Instance());
			}
			else if (entity.goal == DogGoal.DogGoal_Fun) {
				entity.GetFSM().ChangeState(Dog_Idle.Instance());
			}
		}
		
		public override void Exit(Dog entity)
		{
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_Arrive;
        }

	}

}//end namespaces
