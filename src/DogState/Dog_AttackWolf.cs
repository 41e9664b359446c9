/*
 * Drives off a given wolf in one step. Enter makes the wolf run away and plays smoke, a bark sound
 * and a HUD message, and the first Execute returns the dog to Idle.
 */
using UnityEngine;
using SheepState;

namespace DogState {
	public class Dog_AttackWolf : State<Dog> {

        private GameObject target;

        public Dog_AttackWolf(GameObject s) {
            target = s;
        }

        public static Dog_AttackWolf Instance(GameObject target) {
			return new Dog_AttackWolf(target);
		}

		public override void Enter(Dog entity)
		{
            // A null target, or one without a Wolf component, skips every effect, but Execute
            // still moves on to Idle.
            if (null != target && null != target.GetComponent<Wolf>()) {
                Wolf w = target.GetComponent<Wolf>();

                w.Runaway();

                Game.Instance.AddSmokeAnim(w.transform.position);

                // Random.Range on ints excludes its upper bound, so the key ends in 01, 02 or 03.
                string sfxKey = "26_dog_0" + Random.Range(1, 4);//3 variations
                AudioManager.GetInstance().PlaySound(sfxKey);

                HUD.Instance.DisplayMessage("Your dog has chased away the wolf!");
            }
		}
		
		public override void Execute(Dog entity)
		{
            entity.GetFSM().ChangeState(Dog_Idle.Instance());
		}
		
		public override void Exit(Dog entity)
		{
		}

        public override int GetStateType() {
            return 11;
        }
	}

}//end namespaces
