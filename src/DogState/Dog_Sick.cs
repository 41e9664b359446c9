using UnityEngine;
using SheepState;

namespace DogState {
	/// <summary>
	/// Lies still with a sick emoticon and goes back to Idle once cured.
	/// </summary>
	public class Dog_Sick : State<Dog> {

		public Dog_Sick() {
		}

		public static Dog_Sick Instance() {
			return new Dog_Sick();
		}

		public override void Enter(Dog entity)
		{
			entity.ChangeAnimState(DogAnimState.DogState_Lying, false);
			entity.ShowEmoticon(SheepEmo.SheepEmo_Sick);

			entity.StopWalking();
		}
		
		public override void Execute(Dog entity)
		{
			if (!entity.isSick) {
				entity.GetFSM().ChangeState(Dog_Idle.Instance());
			}
		}
		
		public override void Exit(Dog entity)
		{
		}

        public override int GetStateType() {
            return (int)DogStateEnum.DogStateType_Sick;
        }
	}

}//end namespaces
