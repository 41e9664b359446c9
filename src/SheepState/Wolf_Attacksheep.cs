/*
 * Wolf state that resolves an attack on the target GameObject during Enter, then calls Runaway on
 * each update. An unguarded sheep is attacked. A guarded sheep is spared, either with its guardian
 * dog injured or with the dog driving the wolf off.
 */
using UnityEngine;
using SheepState;

namespace SheepState
{
	public class Wolf_Attacksheep : State<Wolf> {
		public GameObject target;
		public Wolf_Attacksheep (GameObject _target) {
			target = _target;
		}
		static public Wolf_Attacksheep Instance(GameObject target) { return new Wolf_Attacksheep(target);}
		
		public override void Enter (Wolf s)
		{
			if ( null != target ){
				Sheep sh = target.GetComponent< Sheep >();				
				if ( null == sh){
					return;
				}
				
				if ( false == sh.isBeingGuarded ){	
                    sh.Attacked();
					Game.Instance.AddSmokeAnim(sh.transform.position);

					HUD.Instance.DisplayMessage("A wolf has attacked one of your sheep!");
				}else{
					// success half chance of preventing
					bool hasChance = Random.Range(1, 3) == 1;
					// Random.Range with ints excludes the upper bound, so the roll above is 1 or
					// 2, giving an even chance of the injury branch.
					if ( hasChance){
						GameObject dogObj = sh.guardian;
						if ( null != dogObj){
							Game.Instance.AddSmokeAnim(dogObj.transform.position);

							Dog dog = dogObj.GetComponent< Dog >();
							string sheepName = sh._name;
							
							string dogName = dog._name;
							
							string message = dogName + " suffered an injury while defending " 
								+ sheepName + " from the wolf!";
							
							dog.Injure();
							HUD.Instance.DisplayMessage(message);
						}
					}else{
						// Picks 1 to 3, naming one of three dog sounds.
						int soundID = Random.Range(1,4);
						string soundName = "26_dog_0"+soundID;
						AudioManager.GetInstance().PlaySound(soundName);

                        // In this branch the smoke is shown at the wolf's position.
                        Game.Instance.AddSmokeAnim(s.transform.position);
						
						string sheepName = sh._name;
						string text = "Your dog successfully prevented the wolf from attacking " + sheepName + "!";
						HUD.Instance.DisplayMessage(text);
					}
				}
			}
		}
		
		public override void Execute (Wolf s)
		{			
			// wolf should only runaway if it has attacked something
			s.Runaway();
		}
		
		public override void Exit (Wolf s)
		{
			
		}
		
		public override int GetStateType ()
		{
			return (int) State<Wolf>.StateType.Wolf_Attacksheep;
		}
	}
}
