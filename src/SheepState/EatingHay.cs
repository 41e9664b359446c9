/*
 * Sheep state for eating food at a grid point. Each update, while hunger is above 10, it lowers
 * hunger, lowers loneliness for happy food, and spends the food Item at that node. When nothing is
 * eaten, the sheep returns to Idle.
 */
using UnityEngine;

namespace SheepState
{
	public class EatingHay : State<Sheep>
	{
		/// <summary>
		/// Stored as a Vector2, so the point's z is dropped.
		/// </summary>
		Vector2 _foodPos;
		public EatingHay (Vector3 pt){
			_foodPos = pt;
		}
		static public EatingHay Instance(Vector3 pt) { return new EatingHay(pt);}
		
		
		public override void Enter(Sheep s)
		{
			s.ChangeAnimState(SheepAnimState.SheepState_Grazing, false);
			s.ShowEmoticon(SheepEmo.SheepEmo_Happy);
		}
		
		public override void Execute(Sheep s)
		{
			bool keepEating = false;
			// increase fullness
			if ( s.hunger > 10.0f){
				NavGraphNode nd = Grass.Instance.pathing.FindNodeAt(new Vector2(_foodPos.x, _foodPos.y));
				// A missing or empty node means nothing is eaten, which sends the sheep back to
				// Idle.
				if ( null != nd && null != nd.occupier){
					GameEntity e = nd.occupier.GetComponent< GameEntity >();
					if ( e.type == GameEntity.ObjectType.Object_Food){				
						s.IncreaseHunger(-1.0f);
					}
					if ( e.IsHappyFood){
						s.IncreaseLoneliness(-1.0f);
					}
					
					Item item = nd.occupier.GetComponent< Item >();
					if ( null != item ){
						item.Use();
						// Food whose value reaches 0 or less is removed from the game.
						if ( item.value <= 0 ){
							Game.Instance.RemoveItem(item.gameObject);
							keepEating = false;
						}
						keepEating = true; // have to both wait for sound to complete and eventual animation
					}				
				}
			}
			
			if ( false == keepEating){
				s.GetFSM().ChangeState(Idle.Instance());
			}
		}
		
		public override void Exit (Sheep s)
		{
			
		}
		
		public override int GetStateType ()
		{
			return (int) State<Sheep>.StateType.SheepState_Eating;
		}
	}
}
