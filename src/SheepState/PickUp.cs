/*
 * Sheep state while picked up. Enter stops walking, plays the walk animation at double speed on
 * body and wool, and takes the sheep off the pathing grid; Exit restores speed 1.
 */
using UnityEngine;

namespace SheepState
{
	public class PickUp : State<Sheep>
	{
		
		public PickUp (){
			
		}
		static public PickUp Instance() { return new PickUp();}
		
		public override void Enter(Sheep s)
		{
			s.StopWalking();
			s.ChangeAnimState(SheepAnimState.SheepState_Walking, false);
			s.GetComponent< Animator >().speed = 2.0f;
			if ( null != s._wool){
				s._wool.GetComponent< Animator >().speed = 2.0f;
			}
			Grass.Instance.Pathing.RemoveSheep(s.gameObject);
		}
		
		public override void Execute(Sheep s)
		{
			
		}
		
		
		public override void Exit(Sheep s)
		{
			s.GetComponent< Animator >().speed = 1.0f;
			if ( null != s._wool){
				s._wool.GetComponent< Animator >().speed = 1.0f;
			}
		}
		
		public override int GetStateType ()
		{
			return (int) State<Sheep>.StateType.SheepState_PickUp;
		}		
	}
}
