/*
 * Runs the farm simulation as one scene component reached through the static Instance, owning the
 * live lists of buildings, decorations, items, sheep, dogs, wolves and bells. Saved farm data
 * arrives as lists of dictionaries through the Load methods, which destroy the old objects,
 * instantiate prefabs, parent them and register each one with the Grass pathing grid; placement
 * and removal methods keep these lists and that grid in step. Update moves animals and items every
 * frame and ticks them once per 0.2 seconds of accumulated time. Item use runs from HandleUseItem
 * into helpers that find stock in toolshed buildings, apply the effect, consume it with Item.Use
 * and end in UseItemCompleted, which saves the game. Time is estimated from a server timestamp
 * plus locally elapsed seconds, and that estimate drives wolf and wool notifications.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/** Overall container class for the entire game. This class will contain the game state
  * and be the main logic core for all the game actions. One instance of this object will
  * exist for the entire game.
  */
public class Game : MonoBehaviour
{
	// Public access
	public GameObject decorationPrefab;
	public GameObject buildingPrefab;
	public GameObject sheepPrefab;
	public GameObject dogPrefab;
	public GameObject flockGroup;
	public GameObject waterPrefab;
	public GameObject smokePrefab;
	public GameObject gunshotPrefab;
	
	/// <summary>
	/// Gift kinds handled by ReceiveGift. Numbering starts at 1, so a value of 0 cast into this
	/// type is rejected there before any branch runs.
	/// </summary>
	public enum RequestGiftType
	{
		RequestGift_Cash = 1,
		RequestGift_Item,
		RequestGift_Decoration,
		RequestGift_Crystal,
		RequestGift_Sheep
	};
	
	/// <summary>
	/// Live scene objects owned by this class. Clear and the Load methods destroy their entries and
	/// replace the lists, so a reference to an old list kept elsewhere can go stale.
	/// </summary>
	public List<GameObject> _decorations;
	public List<GameObject> _buildings;
	public List<GameObject> _flock;
	public List<GameObject> _items;
	public List<GameObject> _wolves;
	/// <summary>
	/// Active bell points. _UpdateFlock counts down their timeLeft and removes them once it drops
	/// below zero.
	/// </summary>
	public List<BellObject> _bells;
	public List<GameObject> _dogs;
	public List<GameObject> _widgets;
	/// <summary>
	/// Created on demand in StartTutorialQuest rather than in Awake, so it can be null until the
	/// first tutorial quest starts.
	/// </summary>
	public List<GameObject> _highlightedObjects;
		
	public HUD theHud;
	
	/// <summary>
	/// Last known server time in seconds. serverCurrentTime adds the local seconds that have passed
	/// since serverTimestampUpdateTime to this value.
	/// </summary>
	public ulong serverTimeStamp;
	public ulong serverTimestampUpdateTime;

	public Game ()
	{
	}
	
	// Private access
	static Game instance = null;
	
	// Entity Managed Properties ///////////////////////
	public int borderType = 1;
	/// <summary>
	/// Seconds accumulated since the last simulation tick. It is reset to zero only once it reaches
	/// 0.2, so a slow frame produces one larger step rather than several ticks.
	/// </summary>
	private float time_since_last_tick_seconds_;
	
	// Game's managed properties ///////////////////////////
	public bool isInitialized = false;
	/// <summary>
	/// Null until Awake has run on the scene's Game component. Other code reads it freely, so any
	/// script using it during its own Awake depends on execution order.
	/// </summary>
	public static Game Instance {
		get { return instance; }
	}
	
	/// <summary>
	/// Sets the singleton and creates the lists that the per-frame and tick loops iterate. _items
	/// is not created here; Clear and LoadItems create it.
	/// </summary>
	private void Awake() {
		instance = this;
		
		_decorations = new List<GameObject>();
		_buildings = new List<GameObject>();
		_flock = new List<GameObject>();
		_wolves = new List<GameObject>();
		_bells = new List<BellObject>();
		_dogs = new List<GameObject>();
		_widgets = new List<GameObject>();
	}
	
	/// <summary>
	/// Losing focus, for example when the app is backgrounded on mobile, is when local
	/// notifications get scheduled. ScheduleNotifications does nothing until the game has been
	/// initialized.
	/// </summary>
	void OnApplicationFocus(bool hasFocus){
		if (!hasFocus){
			ScheduleNotifications();	///Application lost focus
		}	
	}
	/// <summary>
	/// Requests definitions if they have not arrived, then picks one of three load paths: a debug
	/// farm chosen by uid, a fresh farm for a new player, or the saved farm of an existing player.
	/// A new player's farm waits on the NewGame coroutine, so at the moment Init returns
	/// isInitialized is still false on that path.
	/// </summary>
	public void Init() {
		if (!GameManager.Instance.gotDefinitions){
			NetworkManager.Instance.GetGameDefinitions();
			NetworkManager.Instance.GetProductDefinitions();
		}
		// The debug path needs both the flag and a non-empty uid. It marks the player as
		// initialized itself and also asks for the inbox, which the other two paths do not do
		// here.
		if (DebugSettings.Instance.loadDebugGame && DebugSettings.Instance.debugGameUID.Length > 0) {
			PlayerInfo.Instance.uid = DebugSettings.Instance.debugGameUID;
			PlayerInfo.Instance.isInitialized = true;
			GameManager.Instance.LoadUserFarm();
			NetworkManager.Instance.RequestGetInbox();
		} else {
			if (PlayerInfo.Instance.isNewPlayer) {
				// The coroutine is started by its string name, so renaming NewGame without
				// changing this string stops it from running without any compile error.
				StartCoroutine("NewGame");
			} else {
				GameManager.Instance.LoadUserFarm();
			}
		}
		PlayerInfo.UpdateCrystalBalance(null);
	}
	
	/// <summary>
	/// Yields once per frame until the definitions requested in Init have arrived, because field
	/// generation, sheep creation and quest setup all read them. Only after that does it set
	/// isInitialized and report the game as loaded.
	/// </summary>
	private IEnumerator NewGame(){
		Debug.Log("New Game");
		while (!GameManager.Instance.gotDefinitions) {
			yield return null;
		}
		Grass.Instance.GenerateNewField(1);
		
		Debug.Log("New Sheep");
		// Random.Range with integer bounds excludes the upper bound, so it returns 0 or 1 and each
		// of the gender values 2 and 1 comes up half the time.
		SheepGender gender = (SheepGender) ((UnityEngine.Random.Range(0,2) > 0 ? 2 : 1));
		NewSheep(1, gender);
		
		Debug.Log("Init Quests");
		QuestManager.Instance.InitQuests();
		
		Debug.Log("IsInitialized = true");
		isInitialized = true;
		Debug.Log("Game Loaded");
		GameManager.Instance.GameLoaded(false);
	}
	
	/// <summary>
	/// The farm type is stored and used with an offset of one. For example, farmType 0 gives
	/// borderType 1 and generates field 1, and farmType 2 gives borderType 3.
	/// </summary>
	public void NewFarm(int farmType) {
		Clear();
		borderType = farmType + 1;
		Grass.Instance.GenerateNewField(farmType + 1);
	}
	
	/// <summary>
	/// The flock update runs before the grass update every frame, so animals act on the grass state
	/// left by the previous frame.
	/// </summary>
	void Update() {
		_UpdateFlock();
		_UpdateGrass();
	}
	
	/// <summary>
	/// Destroys the GameObjects in each owned list and replaces each list with a new empty one.
	/// Bells are plain objects, so their list is just replaced; the widget and highlight lists are
	/// left untouched.
	/// </summary>
	public void Clear() {
		if (null != _decorations) {
			foreach (GameObject obj in _decorations) {
				UnityEngine.Object.Destroy(obj);
			}
		}
		_decorations = new List<GameObject>();
		
		if (null != _buildings) {
			foreach (GameObject obj in _buildings) {
				UnityEngine.Object.Destroy(obj);
			}
		}
		_buildings = new List<GameObject>();
		
		if (null != _flock) {
			foreach (GameObject obj in _flock) {
				UnityEngine.Object.Destroy(obj);
			}
		}
		_flock = new List<GameObject>();
		
		if (null != _items) {
			foreach (GameObject obj in _items) {
				UnityEngine.Object.Destroy(obj);
			}
		}
		_items = new List<GameObject>();
		
		if (null != _wolves) {
			foreach (GameObject obj in _wolves) {
				UnityEngine.Object.Destroy(obj);
			}
		}
		_wolves = new List<GameObject>();
		_bells = new List<BellObject>();
		
		if (null != _dogs) {
			foreach (GameObject obj in _dogs) {
				UnityEngine.Object.Destroy(obj);
			}
		}
		_dogs = new List<GameObject>();
	}
	
	/// <summary>
	/// Local seconds since serverTimestampUpdateTime, computed as DateTime ticks divided by ticks
	/// per second. This assumes the update time was stored on the same seconds-since-year-one
	/// scale. A negative difference, for example after the device clock moves back, is clamped to
	/// 0.
	/// </summary>
	public ulong elapsedTime
	{
		get{
			long currentime = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
			long elapsed = currentime - (long)serverTimestampUpdateTime;
			return (ulong)Math.Max(0, elapsed);
		}
	}
	
	/// <summary>
	/// Estimated current server time. With serverTimeStamp 1000 and 90 local seconds elapsed it
	/// returns 1090. Wolf timing and notification countdowns are based on this value.
	/// </summary>
	public ulong serverCurrentTime
	{
		get{
			return serverTimeStamp + elapsedTime;
		}
	}
	
		/// <summary>
		/// Returns the server-based estimate from serverCurrentTime, not the raw device clock.
		/// </summary>
		public ulong GetAbsoluteMachineTime(){
		return serverCurrentTime;
	}
	
	/// <summary>
	/// Work is split by rate. Bells, sheep, dogs and wolves get Tick once per 0.2 seconds of
	/// accumulated time, while sheep, dogs and items get FrameUpdate every frame. Wolves have no
	/// per-frame update here.
	/// </summary>
	void _UpdateFlock() {
		time_since_last_tick_seconds_ += Time.deltaTime;
		if (time_since_last_tick_seconds_ >= 0.2f) {
			int idx = 0;
			// Each bell loses the whole accumulated interval. A 30 second bell therefore lasts
			// about 150 ticks of 0.2 seconds. After RemoveAt the index is stepped back so the next
			// bell, now moved into slot i, is not skipped.
			for (int i = 0; i < _bells.Count; i++) {
				_bells[i].timeLeft -= time_since_last_tick_seconds_;
				if (_bells[i].timeLeft < 0) {
					_bells.RemoveAt(i);
					i--;
				}
			}
			
			// Calls GetComponent on every tick, so every entry in _flock, _dogs and _wolves must
			// carry the matching Sheep, Dog or Wolf component.
			for (; idx < _flock.Count; idx++) {
				Sheep sheep = _flock[idx].GetComponent<Sheep>();
				sheep.Tick();
			}
			
			idx = 0;
			for (; idx < _dogs.Count; idx++) {
				Dog dog = _dogs[idx].GetComponent<Dog>();
				dog.Tick();
			}
			
			idx = 0;
			for (; idx < _wolves.Count; idx++) {
			   	Wolf wolf = _wolves[idx].GetComponent<Wolf>();
				wolf.Tick();
			}
			time_since_last_tick_seconds_ = 0.0f;
		}
		
		
		foreach (GameObject sheep in _flock) {
			sheep.GetComponent<Sheep>().FrameUpdate();
		}
		
		foreach (GameObject dog in _dogs) {
			dog.GetComponent<Dog>().FrameUpdate();
		}
		
		
		foreach (GameObject obj in _items) {
			obj.GetComponent<Item>().FrameUpdate();
		}
	}
	
	/// <summary>
	/// Looks up the object named "Grass" by name on every frame, so the scene must contain an
	/// object with exactly that name that has a Grass component.
	/// </summary>
	void _UpdateGrass() {
		GameObject.Find("Grass").GetComponent<Grass>().FrameUpdate();
	}
	
	/// <summary>
	/// Linear count over all buildings by typeID. It returns 0 when none match.
	/// </summary>
	public int GetNumBuildingsOfType(int typeID) {
		int count = 0;
		foreach (GameObject buildingObj in _buildings) {
			Building building = buildingObj.GetComponent<Building>();
			if (typeID == building.typeID) {
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Rebuilds buildings from saved dictionaries. The "typeid" entry selects which building
	/// subclass is added to the instantiated prefab, and that subclass reads the rest of the
	/// dictionary in its Init.
	/// </summary>
	public void LoadBuildings(List<object> list) {
		if (null != _buildings) {
			foreach (GameObject obj in _buildings) {
				UnityEngine.Object.Destroy(obj);
			}
			
			_buildings = new List<GameObject>();
		}
		
		// Each list entry is cast to a string-keyed dictionary by the foreach, so an entry of any
		// other type throws at this point.
		foreach (Dictionary<string, object> buildingDict in list) {
			int buildingID = syUtils.GetAsInt( buildingDict["typeid"] );
			GameObject buildingObj = UnityEngine.Object.Instantiate(buildingPrefab);
			switch ((Building.BuildingType)buildingID) {
			case Building.BuildingType.BuildingType_Storage:
				buildingObj.AddComponent<WarehouseBuilding>();
				buildingObj.GetComponent<WarehouseBuilding>().Init(buildingDict);
				
				break;
			case Building.BuildingType.BuildingType_Shearing:
				buildingObj.AddComponent<ShearBuilding>();
				buildingObj.GetComponent<ShearBuilding>().Init(buildingDict);
			
				break;
			case Building.BuildingType.BuildingType_Barn:
			
				buildingObj.AddComponent<BarnBuilding>();
				buildingObj.GetComponent<BarnBuilding>().Init(buildingDict);
				
				break;
			case Building.BuildingType.BuildingType_Bath:
			
				buildingObj.AddComponent<BathBuilding>();
				buildingObj.GetComponent<BathBuilding>().Init(buildingDict);
				break;
			case Building.BuildingType.BuildingType_Nursery:
			
				buildingObj.AddComponent<NurseryBuilding>();
				buildingObj.GetComponent<NurseryBuilding>().Init(buildingDict);
				
				break;
			case Building.BuildingType.BuildingType_Tools:
			
				buildingObj.AddComponent<ToolsBuilding>();
				buildingObj.GetComponent<ToolsBuilding>().Init(buildingDict);
				break;
			// An unrecognised typeid gets no subclass added, but the object is still parented,
			// added to _buildings and inserted into pathing below.
			default:
				break;
			}
			buildingObj.transform.parent = gameObject.transform;
			_buildings.Add(buildingObj);
			
			// The building is registered with pathing at the position its Init set, so that moving
			// objects route around it.
			Grass.Instance.pathing.InsertBuilding(buildingObj.GetComponent<Building>(), buildingObj.transform.position);
		}
	}
	
	public List<GameObject> GetBuildings () {
		return _buildings;
	}
	
	public List<GameObject> GetDecorations () {
		return _decorations;
	}
	
	/// <summary>
	/// Rebuilds decorations from saved dictionaries. Mushrooms, type ids 97 and 134 (the ids that
	/// AddMushroom and AddHealthyMushroom spawn), are capped at 20 combined: with 25 mushroom
	/// entries the first 20 are kept and the last 5 skipped, while other decorations are never
	/// limited.
	/// </summary>
	public void LoadDecorations (List<object> list) {
		if (null != _decorations) {
			foreach (GameObject obj in _decorations) {
				UnityEngine.Object.Destroy(obj);
			}
			
			_decorations = new List<GameObject>();
		}
		
		int mushcount = 0;
		foreach (Dictionary<string, object> decorationDict in list) {
			int typeID = syUtils.GetAsInt( decorationDict["typeid"] );
			bool isMushroom = (typeID == 97 || typeID == 134);
			if (isMushroom && mushcount >= 20) {
				continue;		///Ignore after 20 mush
			}
			GameObject decorationObj = UnityEngine.Object.Instantiate(decorationPrefab);
			// Decoration.Init reads the position and type from the dictionary, so the pathing
			// insert below uses the loaded position.
			decorationObj.GetComponent<Decoration>().Init(decorationDict);
			decorationObj.transform.parent = gameObject.transform;
			
			_decorations.Add(decorationObj);
			if (isMushroom) {
				mushcount++;
			}
			
			Grass.Instance.pathing.InsertItem(decorationObj, decorationObj.transform.position);
		}
	}
	
	/// <summary>
	/// Rebuilds farm items. Each one is a fresh empty GameObject with an Item component added
	/// rather than a prefab clone, and ToFarmObject is called before the object is listed and
	/// registered with pathing.
	/// </summary>
	public void LoadItems(List<object> items) {
		if (null != _items) {
			foreach (GameObject obj in _items) {
				UnityEngine.Object.Destroy(obj);
			}
			
			_items = new List<GameObject>();
		}	
		
		foreach (Dictionary<string, object> itemDict in items) {
			GameObject itemObj = new GameObject();
			Item item = itemObj.AddComponent<Item>();
			item.Init(itemDict);
			item.ToFarmObject();
			
			_items.Add(itemObj);
			item.transform.parent = gameObject.transform;
			
			Grass.Instance.Pathing.InsertItem(itemObj, item.transform.position);
		}
	}
	
	/// <summary>
	/// Clears the existing list in place instead of replacing it, then recreates each dog from its
	/// dictionary and attaches it under flockGroup.
	/// </summary>
	public void LoadDogs(List<object> dogs) {
		if (null != _dogs) {
			for (var i = 0; i < _dogs.Count; i++) {
				UnityEngine.Object.Destroy(_dogs[i]);
			}
			_dogs.Clear();
		} else {
			_dogs = new List<GameObject>();
		}
		
		foreach (Dictionary<string, object> dog in dogs) {
			GameObject dogObj = UnityEngine.Object.Instantiate(dogPrefab);
			Dog dogPtr = dogObj.GetComponent<Dog>();
			dogPtr.Init(dog);
			_dogs.Add(dogObj);
			Vector3 pos = dogObj.transform.position;
			// Restricts x and y to the range 0 to kWORLDSIZE so a saved position outside the field
			// is pulled onto its edge. For example, x = -5 becomes 0. Z is left unchanged.
			pos.x = Mathf.Clamp(pos.x, 0, Grass.kWORLDSIZE);
			pos.y = Mathf.Clamp(pos.y, 0, Grass.kWORLDSIZE);
			dogObj.transform.position = pos;
			
			dogObj.transform.SetParent(flockGroup.transform);
			
			Grass.Instance.Pathing.InsertAnimal(dogObj, pos);
		}
	}
	
	// Load Sheep data
	public void LoadFlock(List<object> flock) {
		// Like LoadDogs, it clears in place and then recreates sheep. It also checks sheep that
		// were saved as being inside a building, which relies on _buildings having been loaded
		// already.
		if (null != _flock) {
			for (var i = 0; i < _flock.Count; i++) {
				UnityEngine.Object.Destroy(_flock[i]);
			}
			_flock.Clear();
		} else {
			_flock = new List<GameObject>();
		}
		
		foreach (Dictionary<string, object> sheep in flock) {
			GameObject sheepObj = UnityEngine.Object.Instantiate(sheepPrefab);
			Sheep sheepPtr = sheepObj.GetComponent<Sheep>();
			sheepPtr.Init(sheep);
			_flock.Add(sheepObj);
			
			if (sheepPtr.isInBuilding) {
				// Check if the game object really is in the building
				bool inBuilding = false;
				// Asks each building's shear, barn, bath and nursery component whether it holds
				// this uid and stops at the first one that says yes. inBuilding is overwritten by
				// every check, so it ends true only when some building claimed the sheep.
				foreach (GameObject buildingObj in _buildings) {
					ShearBuilding shear =  buildingObj.GetComponent<ShearBuilding>();
					if (null != shear) {
						inBuilding = shear.IsSheepInBuilding(sheepPtr.uid);
						if (inBuilding) {
							break;
						}
					}
					
					BarnBuilding barn =  buildingObj.GetComponent<BarnBuilding>();
					if (null != barn) {
						inBuilding = barn.IsSheepInBuilding(sheepPtr.uid);
						if (inBuilding) {
							break;
						}
					}
					
					BathBuilding bath =  buildingObj.GetComponent<BathBuilding>();
					if (null != bath) {
						inBuilding = bath.IsSheepInBuilding(sheepPtr.uid);
						if (inBuilding) {
							break;
						}
					}
					
					NurseryBuilding nursery =  buildingObj.GetComponent<NurseryBuilding>();
					if (null != nursery) {
						inBuilding = nursery.IsSheepInBuilding(sheepPtr.uid);
						if (inBuilding) {
							break;
						}
					}
				}
				
				// A sheep flagged as inside a building that no building claims is released back
				// onto the field instead of staying hidden.
				if (!inBuilding) {
					Debug.Log("Found lost sheep id " + sheepPtr.uid);
					sheepPtr.ExitBuilding();	// Bring the sheep out of the building as it is lost
				}
			}
			
			Vector3 pos = sheepObj.transform.position;
			pos.x = Mathf.Clamp(pos.x, 0, Grass.kWORLDSIZE);
			pos.y = Mathf.Clamp(pos.y, 0, Grass.kWORLDSIZE);
			sheepObj.transform.position = pos;
			
			sheepObj.transform.SetParent(flockGroup.transform);
				
			// Sheep go into pathing through InsertSheep with a 2D position, unlike dogs, which use
			// InsertAnimal.
			SPathing path = Grass.Instance.pathing;
			path.InsertSheep(sheepObj, new Vector2(pos.x, pos.y));
		}
	}
	
	/// <summary>
	/// Returns 0 instead of throwing when the flock list has not been created.
	/// </summary>
	public int GetNumSheep() {
		if (null == _flock) {
			return 0;
		}
		
		return _flock.Count;
	}
	
	/// <summary>
	/// Linear search by uid. It returns null when no sheep matches.
	/// </summary>
	public GameObject GetSheepWithUID(UInt64 uid) {
		foreach (GameObject sheepObj in _flock) {
			Sheep sheep = sheepObj.GetComponent<Sheep>();
			if (sheep.uid == uid) {
				return sheepObj;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Static, so it holds one saved position shared by all instances. CancelUnitPlacement moves
	/// the object back to this position in move mode.
	/// </summary>
	private static Vector3 _selectedStartingCenter = new Vector3();		// The original center point of an object that is moved
	/// <summary>
	/// The single object currently in a placement, move or pickup flow. Confirm and Cancel act on
	/// it, so only one such flow can be active at a time.
	/// </summary>
	private GameObject draggingObject = null;
	/// <summary>
	/// The item currently being used. HandleUseItem reads it without a null check, and
	/// UseItemCompleted clears it once its value runs out.
	/// </summary>
	public Item activeItem;
	
	/// <summary>
	/// Records the start position and marks the object as dragged. The object is taken out of
	/// pathing for the duration of the drag; Confirm or Cancel in move mode must reinsert it.
	/// </summary>
	public void StartMovingBuilding(GameObject selected) {
		_selectedStartingCenter = selected.transform.position;
		
		draggingObject = selected;
		selected.gameObject.AddComponent<DraggingObject>();
		Grass.Instance.Pathing.RemoveObject(selected);	// Remove the object from the pathing engine so other moving objects can collide with it
	}
	
	/// <summary>
	/// The definition's "category" decides what is built: 0 gives a building at the requested
	/// level, 1 gives a decoration with a new uid, and any other value logs an error and returns
	/// null.
	/// </summary>
	public GameObject StartUnitPlacement(int unitTypeID, int level) {
		Dictionary<string, object> dict = GameManager.Instance.GetBuildingDefinition(unitTypeID);
		int category = syUtils.GetAsInt( dict["category"] );
		
		GameObject newUnit = null;
		
		if (category == 0) {	// Building
			newUnit = NewBuildingOfType(unitTypeID, level);
		} else  if (category == 1) {
			newUnit = UnityEngine.Object.Instantiate (decorationPrefab);
			Decoration decoration = newUnit.GetComponent<Decoration>();
			decoration.Init(unitTypeID, GameManager.GenerateUID());
		}
		
		if (null == newUnit) {
			Debug.Log("ERROR spawning new unit " + unitTypeID);
			return null;
		}
		
		draggingObject = newUnit.gameObject;
		newUnit.gameObject.AddComponent<DraggingObject>();
		
		// Start the unit's position at the center of the screen
		Vector3 objpos = newUnit.transform.position;
		// Projects the screen centre onto the camera's near plane and keeps the unit's own z, so
		// the new unit appears in the middle of the view without changing its depth.
		Vector3 centerWP = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, Camera.main.nearClipPlane));
		newUnit.gameObject.transform.position = new Vector3(centerWP.x, centerWP.y, objpos.z);
		newUnit.gameObject.transform.parent = gameObject.transform;
		
		return newUnit;
	}
	
	/// <summary>
	/// Builds a farm copy of the given stored item by round-tripping it through Encode and Init,
	/// rather than moving the original object. That copy is what gets dragged.
	/// </summary>
	public GameObject StartItemPlacement(Item item) {
		GameObject itemObj = new GameObject();
		itemObj.AddComponent<Item>();
		itemObj.GetComponent<Item>().Init(item.Encode());
		
		itemObj.gameObject.SetActive(true);
		
		itemObj.GetComponent<Item>().ToFarmObject();
		itemObj.gameObject.AddComponent<DraggingObject>();
		draggingObject = itemObj.gameObject;
		
		// Start in the middle of the screen
		Vector3 objpos = itemObj.transform.position;
		Vector3 centerWP = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, Camera.main.nearClipPlane));
		itemObj.transform.position = new Vector3(centerWP.x, centerWP.y, objpos.z);
		itemObj.transform.parent = gameObject.transform;
		return itemObj;
	}
	
	/// <summary>
	/// Every listed entity type, buildings included, uses the same pathing check on the object's
	/// BoxCollider2D. Any other type is always invalid, so it can never be confirmed.
	/// </summary>
	public bool IsPlacementValid(GameEntity newUnit) {
		bool placementValid = false;
		switch (newUnit.type) {
		case GameEntity.ObjectType.Object_Decoration:
		case GameEntity.ObjectType.Object_Food:
		case GameEntity.ObjectType.Object_Sheep:
		case GameEntity.ObjectType.Object_Widget:
			placementValid = Grass.Instance.Pathing.IsPlacementValid(newUnit.GetComponent<BoxCollider2D>());
			break;
		case GameEntity.ObjectType.Object_Building:
			placementValid = Grass.Instance.Pathing.IsPlacementValid(newUnit.GetComponent<BoxCollider2D>());
			break;
		default:
			break;
		}

		return placementValid;
	}
	
	// Notification that the user accepted the current item placement
	public bool ConfirmUnitPlacement(HUD.InteractionMode mode) {
		if (null == draggingObject) {
			return false;
		}
		
		if (!IsPlacementValid(draggingObject.GetComponent<GameEntity>())) {
			return false;
		}
		
		Destroy(draggingObject.GetComponent<DraggingObject>());
		
		draggingObject.GetComponent<SpriteRenderer>().sortingLayerName = "world";
		SpriteRenderer[] rends = draggingObject.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer renderer in rends) {
			renderer.sortingLayerName = "world";
		}
		
		if (mode == HUD.InteractionMode.Mode_Placing) {
			GameEntity object_ptr = draggingObject.GetComponent<GameEntity>();
			Grass.Instance.Pathing.RemoveObject(draggingObject);	// Remove the object from the pathing engine as we just added it while it was floating empty
			
			// A newly placed decoration or building joins its list and is reinserted into pathing,
			// and the matching quest is notified with a count of 1.
			if (object_ptr.type == GameEntity.ObjectType.Object_Decoration) {
				_decorations.Add(draggingObject);
				Grass.Instance.pathing.InsertItem(draggingObject, draggingObject.transform.position);
				Decoration decoration = draggingObject.GetComponent<Decoration>();
				QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_Decoration, decoration.typeID, 1);
			} else if (object_ptr.type == GameEntity.ObjectType.Object_Building) {
				_buildings.Add(draggingObject);
				Grass.Instance.pathing.InsertBuilding(draggingObject.GetComponent<Building>(), draggingObject.transform.position);
				Building building = draggingObject.GetComponent<Building>();
				QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_Building, building.typeID, 1);
				
			} else if (object_ptr.type == GameEntity.ObjectType.Object_Widget || object_ptr.type == GameEntity.ObjectType.Object_Food) {
				Item item = object_ptr.GetComponent<Item>();
				Dictionary<string, object> dict = GameManager.Instance.GetItemDefinition(item.typeID);
				int storageType = syUtils.GetAsInt(dict["storage_type"]);
				_items.Add(object_ptr.gameObject);
				GameObject buildingObj = GetBuildingWithUID(item.owner);
				
				if (null != buildingObj) {
					if (storageType == 1) {
						WarehouseBuilding building = buildingObj.GetComponent<WarehouseBuilding>();
						building.RemoveItem(item.uid);
					}
					
					if (storageType == 2) {
						ToolsBuilding building = buildingObj.GetComponent<ToolsBuilding>();
						building.RemoveItem(item.uid);
					}
				}
				QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_Food, item.typeID, 1);
				Grass.Instance.pathing.InsertItem(draggingObject, draggingObject.transform.position);
			}
			
		} else if (mode == HUD.InteractionMode.Mode_MoveBuilding) {
			GameEntity gameObj = draggingObject.GetComponent<GameEntity>();

			if (gameObj.type == GameEntity.ObjectType.Object_Building) {
				Grass.Instance.pathing.InsertBuilding(draggingObject.GetComponent<Building>(), draggingObject.transform.position);
			} else if (gameObj.type == GameEntity.ObjectType.Object_Decoration) {
				Grass.Instance.pathing.InsertItem(draggingObject, draggingObject.transform.position);
			}
		}
		AudioManager.GetInstance().PlaySound("05_placebuilding_01");
		GameManager.Instance.SaveGame();
		return true;
	}
	
	/// <summary>
	/// Placing mode destroys the new object, which was never added to a list. Move mode restores
	/// the saved start position, colour and layer and reinserts the object into pathing, which
	/// StartMovingBuilding removed it from.
	/// </summary>
	public void CancelUnitPlacement(HUD.InteractionMode mode) {
		if (mode == HUD.InteractionMode.Mode_Placing) {
			// this is a new item , destroy the GameObject
			UnityEngine.Object.Destroy(draggingObject);
			draggingObject = null;
		} else if (mode == HUD.InteractionMode.Mode_MoveBuilding) {
			draggingObject.transform.position = _selectedStartingCenter;
			draggingObject.GetComponent<SpriteRenderer>().color = Color.white;
			draggingObject.GetComponent<SpriteRenderer>().sortingLayerName = "world";
			UnityEngine.Object.Destroy(draggingObject.GetComponent<DraggingObject>());
			if (draggingObject.GetComponent<GameEntity>().type == GameEntity.ObjectType.Object_Decoration) {
				Grass.Instance.Pathing.InsertItem(draggingObject, _selectedStartingCenter);
			} else {
				Grass.Instance.Pathing.InsertBuilding(draggingObject.GetComponent<Building>(), _selectedStartingCenter);
			}
		}
	}
	
	/// <summary>
	/// Every known building type is created already complete, with Rotate_L rotation and the given
	/// level. An unknown type id returns null with nothing instantiated.
	/// </summary>
	public GameObject NewBuildingOfType(int unitTypeID, int level) {
		GameObject buildingObject = null;
		switch ((Building.BuildingType)unitTypeID) {
		case Building.BuildingType.BuildingType_Storage:
			buildingObject = UnityEngine.Object.Instantiate (buildingPrefab);
			buildingObject.AddComponent<WarehouseBuilding>();
			buildingObject.GetComponent<WarehouseBuilding>().Init(unitTypeID, GameEntity.BuildStatus.BuildStatus_Complete, Building.BuildRotation.Rotate_L, level);
			break;
		case Building.BuildingType.BuildingType_Shearing:
			buildingObject = UnityEngine.Object.Instantiate (buildingPrefab);
			buildingObject.AddComponent<ShearBuilding>();
			buildingObject.GetComponent<ShearBuilding>().Init(unitTypeID, GameEntity.BuildStatus.BuildStatus_Complete, Building.BuildRotation.Rotate_L, level);
			break;
		case Building.BuildingType.BuildingType_Barn:
			buildingObject = UnityEngine.Object.Instantiate (buildingPrefab);
			buildingObject.AddComponent<BarnBuilding>();
			buildingObject.GetComponent<BarnBuilding>().Init(unitTypeID, GameEntity.BuildStatus.BuildStatus_Complete, Building.BuildRotation.Rotate_L, level);
			break;
		case Building.BuildingType.BuildingType_Bath:
			buildingObject = UnityEngine.Object.Instantiate (buildingPrefab);
			buildingObject.AddComponent<BathBuilding>();
			buildingObject.GetComponent<BathBuilding>().Init(unitTypeID, GameEntity.BuildStatus.BuildStatus_Complete, Building.BuildRotation.Rotate_L, level);
			break;
		case Building.BuildingType.BuildingType_Nursery:
			buildingObject = UnityEngine.Object.Instantiate (buildingPrefab);
			buildingObject.AddComponent<NurseryBuilding>();
			buildingObject.GetComponent<NurseryBuilding>().Init(unitTypeID, GameEntity.BuildStatus.BuildStatus_Complete, Building.BuildRotation.Rotate_L, level);
			break;
		case Building.BuildingType.BuildingType_Tools:
			buildingObject = UnityEngine.Object.Instantiate (buildingPrefab);
			buildingObject.AddComponent<ToolsBuilding>();
			buildingObject.GetComponent<ToolsBuilding>().Init(unitTypeID, GameEntity.BuildStatus.BuildStatus_Complete, Building.BuildRotation.Rotate_L, level);
			break;
		default:
			break;
		}
		return buildingObject;
	}
	
	/// <summary>
	/// Storage type 0 means the item needs no storage and returns null. Type 2 searches buildings
	/// of type 44 and any other non-zero type searches type 42. The first building in list order
	/// that has capacity is returned, not the closest.
	/// </summary>
	public Building CheckAvailableStorage(int storageType) {
		if (storageType == 0) {
			return null;
		}
		
		int storageID = (storageType == 2) ? 44 : 42;
		
		foreach (GameObject buildingObj in _buildings) {
			Building building = buildingObj.GetComponent<Building>();
			if (null != building && building.HasCapacity() && building.typeID == storageID) {
				return building;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns as soon as the match is removed. Continuing the foreach after changing the list
	/// would throw on the next step. An object not in the list is ignored.
	/// </summary>
	public void RemoveDecoration(GameObject obj) {
		foreach(GameObject itemObj in _decorations) {
			if (itemObj == obj) {
				_decorations.Remove(obj);
				Grass.Instance.pathing.RemoveObject(obj);
				Destroy(obj);
				return;
			}
		}
	}
	
	public void RemoveBuilding(GameObject obj) {
		foreach(GameObject itemObj in _buildings) {
			if (itemObj == obj) {
				_buildings.Remove(obj);
				Grass.Instance.pathing.RemoveObject(obj);
				Destroy(obj);
				return;
			}
		}	
	}
	
	/// <summary>
	/// Matches by uid and removes the sheep from pathing and from the flock, but does not destroy
	/// its GameObject; SellSheep destroys it after calling this.
	/// </summary>
	public bool RemoveSheep(Sheep sheep) {
		for (var i = 0; i < _flock.Count; i++ ) {
			GameObject sheepObj = _flock[i];
			Sheep checkSheep = sheepObj.GetComponent<Sheep>();
			if (checkSheep.uid == sheep.uid) {
				Grass.Instance.Pathing.RemoveSheep(sheepObj);
				_flock.Remove(sheepObj);
				return true;
			}
		}
		return false;
	}
    
	/// <summary>
	/// Like RemoveSheep, it leaves the dog's GameObject alive and only unregisters and unlists it.
	/// </summary>
	public bool RemoveDog(Dog dog) {
		for (var i = 0; i < _dogs.Count; i++ ) {
			GameObject dogObj = _dogs[i];
			Dog checkDog = dogObj.GetComponent<Dog>();
			if (checkDog.uid == dog.uid) {
				Grass.Instance.Pathing.RemoveAnimal(dogObj);
				_dogs.Remove(dogObj);
				return true;
			}
		}
		return false;
	}
    
	/// <summary>
	/// Matches by GameObject reference rather than uid and destroys the wolf. No pathing call is
	/// made for wolves here.
	/// </summary>
	public bool RemoveWolf(Wolf wolf) {
		for (var i = 0; i < _wolves.Count; i++ ) {
			GameObject wolfObj = _wolves[i];
			if (wolf.gameObject == wolfObj) {
				_wolves.RemoveAt(i);
				Destroy(wolf.gameObject);
				return true;
			}
		}
		return false;
	}
    
	/// <summary>
	/// Same pattern as RemoveDecoration: the first matching entry is unlisted, taken out of pathing
	/// and destroyed, and the method then returns.
	/// </summary>
	public void RemoveItem(GameObject obj) {
		foreach(GameObject itemObj in _items) {
			if (itemObj == obj) {
				_items.Remove(obj);
				Grass.Instance.pathing.RemoveObject(obj);
				Destroy(obj);
				return;
			}
		}
	}
	
	/// <summary>
	/// Creates a dog with a new uid at the screen centre, registers it with pathing and counts it
	/// toward the dog quest.
	/// </summary>
	public void NewDog(int typeID) {
		GameObject dogObj = UnityEngine.Object.Instantiate(dogPrefab);
		Dog dog = dogObj.GetComponent<Dog>();
		dog.Init(typeID, GameManager.GenerateUID(), false);
		dog.InitBirthDate();
		
		// The dog's gender is a 50/50 roll between values 2 and 1.
		SheepGender gender = (SheepGender) ((UnityEngine.Random.Range(0,2) > 0 ? 2 : 1));
		dog.gender = gender;
		
		Vector3 centerWP = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, Camera.main.nearClipPlane));
		Vector3 objpos = dogObj.transform.position;
		dogObj.transform.position = new Vector3(centerWP.x, centerWP.y, objpos.z);
		dogObj.transform.SetParent(flockGroup.transform);
		
		_dogs.Add(dogObj);
		
		
		// Add to our path manager
		Grass.Instance.Pathing.InsertAnimal(dogObj, new Vector2(centerWP.x, centerWP.y));
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_DogCount, 1, 1);
	}
	
	public void AddSheep(GameObject sheep) {
		_flock.Add(sheep);
		sheep.transform.SetParent(flockGroup.transform);
	}
	
	/// <summary>
	/// Creates an adult sheep at the screen centre. Gender_None asks for a random gender. If the
	/// flock holds exactly one sheep before this one is added, a random request is replaced by the
	/// opposite of that first sheep's gender.
	/// </summary>
	public void NewSheep(int typeID, SheepGender gender) {
		GameObject sheepObj = UnityEngine.Object.Instantiate(sheepPrefab);
		Vector3 centerWP = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, Camera.main.nearClipPlane));
		Vector3 objpos = sheepObj.transform.position;
		sheepObj.transform.position = new Vector3(centerWP.x, centerWP.y, objpos.z);
		sheepObj.transform.SetParent(flockGroup.transform);
		
		Sheep sheep = sheepObj.GetComponent<Sheep>();
		if (sheep != null) {
			sheep.Init(typeID, GameManager.GenerateUID(), false);
			sheep.InitBirthDate();
			
			if (gender == SheepGender.Gender_None) {
				// Range(0,100) returns 0 to 99, so values 50 to 99 give 2 and values 0 to 49 give
				// 1, an even split.
				sheep.gender = (SheepGender)(UnityEngine.Random.Range(0,100) >= 50? 2: 1);
			} else {
				sheep.gender = gender;
			}
			
			if (GetNumSheep() == 1) {
				///  make sure the 2nd sheep is opposite gender
				Sheep sheep1 = _flock[0].GetComponent<Sheep>();
				if (gender == SheepGender.Gender_None) {
					// The first sheep being Gender_Female gives value 1 and any other gender gives
					// 2. An explicit gender passes through unchanged.
					SheepGender gender_flip = (SheepGender)(sheep1.gender == SheepGender.Gender_Female? 1 : 2);
					sheep.gender = gender_flip;
				} else {
					sheep.gender = gender;
				}
			}
			
			_flock.Add(sheepObj);
			
			// Add to our path manager
			Grass.Instance.Pathing.InsertSheep(sheepObj, new Vector2(centerWP.x, centerWP.y));
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_SheepCount, 1, 1);
		}
	}
	
	/// <summary>
	/// Creates and initialises a sheep but does not position it, list it or register it with
	/// pathing. The caller has to do that, for example through AddSheep.
	/// </summary>
	public GameObject NewSheep(int typeID, SheepGender gender, bool isBaby) {
		GameObject sheepObj = UnityEngine.Object.Instantiate(sheepPrefab);
		Sheep sheep = sheepObj.GetComponent<Sheep>();
		sheep.isBaby = isBaby;
		if (sheep != null) {
			sheep.Init(typeID, GameManager.GenerateUID(), isBaby);
			sheep.gender = gender;
			sheep.InitBirthDate();
		}
		return sheepObj;
	}
	
	/// <summary>
	/// Same as NewSheep without the gender pairing rule: it always initialises a baby with exactly
	/// the gender given.
	/// </summary>
	public void NewBabyLamb(int typeID, SheepGender gender) {
		GameObject sheepObj = UnityEngine.Object.Instantiate(sheepPrefab);
		Vector3 centerWP = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, Camera.main.nearClipPlane));
		Vector3 objpos = sheepObj.transform.position;
		sheepObj.transform.position = new Vector3(centerWP.x, centerWP.y, objpos.z);
		sheepObj.transform.SetParent(flockGroup.transform);
		
		Sheep sheep = sheepObj.GetComponent<Sheep>();
		if (sheep != null) {
			sheep.Init(typeID, GameManager.GenerateUID(), true);
			sheep.InitBirthDate();
			sheep.gender = gender;
			
			_flock.Add(sheepObj);
			
			// Add to our path manager
			Grass.Instance.Pathing.InsertSheep(sheepObj, new Vector2(centerWP.x, centerWP.y));
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_SheepCount, 1, 1);
		}
	}
	
	/// <summary>
	/// Succeeds only when the flock contains at least one female and one male. The mother is picked
	/// at random among the females, and the lamb takes her typeID with a random gender. Returns
	/// false and creates nothing otherwise.
	/// </summary>
	public bool NewLambInField() {
		bool foundFemale = false;
		bool foundMale = false;
		List<Sheep> sheep_fertile = new List<Sheep>();
		foreach (GameObject sheepObj in _flock) {
			Sheep sheep = sheepObj.GetComponent<Sheep>();
			if (sheep.gender == SheepGender.Gender_Female) {
				foundFemale = true;
				sheep_fertile.Add(sheep);
			}
			if (sheep.gender == SheepGender.Gender_Male) {
				foundMale = true;
			}
		}
		
		if (foundFemale && foundMale) {
			int mom = UnityEngine.Random.Range(0, sheep_fertile.Count);
			SheepGender gen = (SheepGender)((UnityEngine.Random.Range(0,2) == 1) ? 2 : 1);
			NewBabyLamb(sheep_fertile[mom].typeID, gen);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Marks the sheep as the dragged object and lets the Sheep component handle the pickup. It is
	/// not removed from the flock or from pathing here.
	/// </summary>
	public void PickupSheep(GameObject sheep) {
		draggingObject = sheep;
		Sheep sheepPtr = sheep.GetComponent<Sheep>();
		sheepPtr.Pickup();
	}

	/// <summary>
	/// Searches toolshed buildings in _buildings order and then each inventory in order, returning
	/// the first item with that typeID, or null. The Find methods below follow the same scan and
	/// differ only in the item test.
	/// </summary>
	public Item FindToolOfType(int _typeID) {
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().IsToolshed()) {
				ToolsBuilding toolshed = _buildings[i].GetComponent<ToolsBuilding>();
				if (null != toolshed) {
					List<Item> items = toolshed.GetInventory();
					for (var j = 0; j < items.Count; j++) {
						if (items[j].typeID == _typeID) {
							return items[j];
						}
					}
				}
			}
		}
		return null;
	}

	public Item FindInstagrow() {
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().IsToolshed()) {
				ToolsBuilding toolshed = _buildings[i].GetComponent<ToolsBuilding>();
				if (null != toolshed) {
					List<Item> items = toolshed.GetInventory();
					for (var j = 0; j < items.Count; j++) {
						if (items[j].IsInstagrow) {
							return items[j];
						}
					}
				}
			}
		}
		return null;
	}

	public Item FindElixir() {
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().IsToolshed()) {
				ToolsBuilding toolshed = _buildings[i].GetComponent<ToolsBuilding>();
				if (null != toolshed) {
					List<Item> items = toolshed.GetInventory();
					for (var j = 0; j < items.Count; j++) {
						if (items[j].IsElixir) {
							return items[j];
						}
					}
				}
			}
		}
		return null;
	}

	public Item FindMedicine() {
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().IsToolshed()) {
				ToolsBuilding toolshed = _buildings[i].GetComponent<ToolsBuilding>();
				if (null != toolshed) {
					List<Item> items = toolshed.GetInventory();
					for (var j = 0; j < items.Count; j++) {
						if (items[j].IsMedicine) {
							return items[j];
						}
					}
				}
			}
		}
		return null;
	}

	public Item FindSteroids() {
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().IsToolshed()) {
				ToolsBuilding toolshed = _buildings[i].GetComponent<ToolsBuilding>();
				if (null != toolshed) {
					List<Item> items = toolshed.GetInventory();
					for (var j = 0; j < items.Count; j++) {
						if (items[j].IsSteroids) {
							return items[j];
						}
					}
				}
			}
		}
		return null;
	}
	public Item FindYouthPotion() {
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().IsToolshed()) {
				ToolsBuilding toolshed = _buildings[i].GetComponent<ToolsBuilding>();
				if (null != toolshed) {
					List<Item> items = toolshed.GetInventory();
					for (var j = 0; j < items.Count; j++) {
						if (items[j].IsYouthPotion) {
							return items[j];
						}
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Same scan over warehouse buildings, matching on typeID.
	/// </summary>
	public Item FindWarehouseItemOfType(int itemID) {
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().IsWarehouse()) {
				WarehouseBuilding warehouse = _buildings[i].GetComponent<WarehouseBuilding>();
				if (null != warehouse) {
					List<Item> items = warehouse.GetInventory();
					for (var j = 0; j < items.Count; j++) {
						if (items[j].typeID == itemID) {
							return items[j];
						}
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Counts matching item entries across all warehouses. It does not sum their value fields.
	/// </summary>
	public int GetWarehouseItemCount(int typeID) {
		int cnt = 0;
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().IsWarehouse()) {
				WarehouseBuilding warehouse = _buildings[i].GetComponent<WarehouseBuilding>();
				if (null != warehouse) {
					List<Item> items = warehouse.GetInventory();
					for (var j = 0; j < items.Count; j++) {
						if (items[j].typeID == typeID) {
							cnt++;
						}
					}
				}
			}
		}
		
		return cnt;
	}
	
	/// <summary>
	/// When bSell is true it pays out item.value and reports the sale and earnings quests. In both
	/// cases it removes the item from the building whose uid equals item.owner, but it destroys the
	/// item's GameObject only when selling. UseItemCompleted calls it with false and destroys the
	/// object itself.
	/// </summary>
	public void SellItem(Item item, bool bSell) {
		if (null == item) {
			return;
		}
		
		if (bSell) {
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_SellItem, item.typeID, 1);
			PlayerInfo.Instance.AddCash(item.value);
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_EarnMoney, 0, item.value);
		}
		
		UInt64 owner = item.owner;
		Building buildingBase = null;
		
		for (var i = 0; i < _buildings.Count; i++) {
			if (_buildings[i].GetComponent<Building>().uid == owner) {
				buildingBase = _buildings[i].GetComponent<Building>();
				break;
			}
		}
		
		if (null != buildingBase) {
			bool found = false;
			// The toolshed and warehouse checks are separate ifs, so a building that reports both
			// would have the warehouse result overwrite found.
			if (buildingBase.IsToolshed()) {
				ToolsBuilding shed = buildingBase.GetComponent<ToolsBuilding>();
				found = shed.RemoveItem(item);
			}
			
			if (buildingBase.IsWarehouse()) {
				WarehouseBuilding warehouse = buildingBase.GetComponent<WarehouseBuilding>();
				found = warehouse.RemoveItem(item);
			}
			
			if (bSell) {
				Destroy(item.gameObject);
			}
			
			if (!found) {
				Debug.Log("Item to be removed not found");
			}
		}
	}
	
	/// <summary>
	/// Only sheep currently flagged sick receive Cure.
	/// </summary>
	public void CureAllSheep() {
		for (var i = 0; i < _flock.Count; i++) {
			Sheep sheep = _flock[i].GetComponent<Sheep>();
			if (sheep.isSick) {
				sheep.Cure();
			}
		}
	}
	
	/// <summary>
	/// Converts the world point to screen space and casts a ray through it, then returns the first
	/// hit whose entity type is enabled in objectFlag. The flag checks run in a fixed order for
	/// each hit; sheep inside a building are passed over, and the Building flag also matches
	/// decorations.
	/// </summary>
	public GameEntity FindObjectAt(Vector3 worldLocation, uint objectFlag) {
		Vector3 spos = Camera.main.WorldToScreenPoint(worldLocation);
		Ray ray = Camera.main.ScreenPointToRay(spos);
		RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(ray);
		
		for (int i = 0; i < hits.Length; i++) {
			if (hits[i].collider != null) {
				GameObject hitObject = hits[i].collider.gameObject;
				
				GameEntity objptr = hitObject.GetComponent<GameEntity>();
				
				if (objptr != null) {
					if ((objectFlag & (uint)GameEntity.ObjectFlag.ObjectFlag_Widget) > 0 &&
						objptr.type == GameEntity.ObjectType.Object_Widget)
					{
						return objptr;
					}
					
					if ((objectFlag & (uint)GameEntity.ObjectFlag.ObjectFlag_EasterEgg) > 0 &&
						objptr.type == GameEntity.ObjectType.Object_FlyingEgg)
						{
						return objptr;
					}

					if ((objectFlag & (uint)GameEntity.ObjectFlag.ObjectFlag_Sheep) > 0 &&
						objptr.type == GameEntity.ObjectType.Object_Sheep)
					{
						Sheep sheepPtr = objptr.GetComponent<Sheep>();
						if (false == sheepPtr.isInBuilding) {
							return objptr;
						}
					}
					
					if ((objectFlag & (uint)GameEntity.ObjectFlag.ObjectFlag_Dog) > 0 &&
						objptr.type == GameEntity.ObjectType.Object_Dog)
					{
						return objptr;
					}
					
					if ((objectFlag & (uint)GameEntity.ObjectFlag.ObjectFlag_Wolf) > 0 &&
						objptr.type == GameEntity.ObjectType.Object_Wolf)
					{
						return objptr;
					}
					
					if ((objectFlag & (uint)GameEntity.ObjectFlag.ObjectFlag_Building) > 0) {
						if (objptr.type == GameEntity.ObjectType.Object_Building || objptr.type == GameEntity.ObjectType.Object_Decoration) {
							return objptr;
						}
					}
					
					if ((objectFlag & (uint)GameEntity.ObjectFlag.ObjectFlag_GrassPatch) > 0 &&
						objptr.type == GameEntity.ObjectType.Object_Grass) {
						return objptr;
					}
				}
			}
		}
		
		return null;
	}
	
	
	/* ITEMS use functions */
	// Called when an item is used , right now just instagro and medcine
	public void UseItemCompleted() {
		if (null == activeItem) {
			return;
		}
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_UseItem, activeItem.typeID, 1);
		HUD.Instance.itemCountLabel.text = activeItem.value.ToString();
		
		if (0 >= activeItem.value) {
			// do cleanup
			Dictionary<string, object> itemdict = GameManager.Instance.GetItemDefinition(activeItem.typeID);
			string msg = itemdict["name"].ToString() + " used!";
			HUD.Instance.DisplayMessage(msg);
			SellItem(activeItem, false);
			Destroy(activeItem.gameObject);
			activeItem = null;
			HUD.Instance.HideActiveItem();
		}
		GameManager.Instance.SaveGame();
	}
	
	// Public API
	// Handle any click while in use mode
	public void HandleUseItem(GameEntity entity) {
		bool consume = false;
		
		switch (entity.type) {
		case GameEntity.ObjectType.Object_Sheep: 
			Sheep sheep = entity.GetComponent<Sheep>();
			sheep.Look();
			
			// Each sheep item is checked against the sheep's state first; a refusal only shows a
			// message and spends nothing.
			if (activeItem.IsInstagrow) {
				UseInstaGrow(sheep);				
			} else if (activeItem.IsElixir) {
				UseElixir(sheep);					
			} else if (activeItem.IsMedicine) {
				if (sheep.isSick) {
					UseMedicine(sheep);
				} else if (sheep.isDying) {
					GameManager.ShowCustomMessage("Medicine can't save this sheep now, you need to give it Elixir of Life.", null, null);
				} else {
					GameManager.ShowCustomMessage("This sheep is not sick", null, null);
				}
			} else if (activeItem.IsYouthPotion) {
				if (sheep.isBaby) {
					if (sheep.isForeverYoung) {
						GameManager.ShowCustomMessage("This lamb has already taken the Elixir of Youth potion", null, null);
					} else {
						UseYouthPotion(sheep);
					}
				} else {
					GameManager.ShowCustomMessage("Elixir of Youth can only be used on baby lamb", null, null);
				}
			} else if (activeItem.IsSteroids) {
				if (sheep.isBaby) {
					UseSteroids(sheep);
				} else {
					GameManager.ShowCustomMessage("This sheep is already all grown up", null, null);
				}
			} else if (activeItem.IsPerfume) {
				sheep.UsePerfume();
				consume = true;
			}
			break;
			
		case GameEntity.ObjectType.Object_Dog:
		
			Dog dog = entity.GetComponent<Dog>();
			if (activeItem.IsDogFood) {
				FeedDog(dog);
			} else if (activeItem.IsMedicine) {
				UseMedicineOnDog(dog);
			}
			break;
			
		case GameEntity.ObjectType.Object_Grass:
			
			// Only watering pots, fertilizer and bells count as used on grass; any other item
			// clicked on a patch leaves its count unchanged.
			bool process_item = true;
			
			GrassPatch grass = entity.GetComponent<GrassPatch>();
			
			if (activeItem.IsWateringPot) {
				WaterPatch(grass);
			} else if (activeItem.IsFertilizer) {
				FertilizePlot(grass);
			} else if (activeItem.IsBell) {
				OnBellItemUsed(grass);
			} else {
				process_item = false;
			}
			
			// Process use item
			if (process_item) {
				activeItem.Use();
				HUD.Instance.itemCountLabel.text = activeItem.value.ToString();
				if (activeItem.value <= 0) {
					UseItemCompleted();
				}
			}
			break;
			
		case GameEntity.ObjectType.Object_Decoration:
			// The shovel starts a move of the clicked decoration through the HUD. Gloves remove
			// only mushrooms, and the ice melter removes only snow decorations.
			if (activeItem.IsShovel) {
				HUD.Instance._selected = entity.gameObject;
				HUD.Instance.MoveItem();
			} else if (activeItem.IsGloves && entity.IsMushroom) {
				consume = true;
				RemoveDecoration(entity.gameObject);
			} else if (activeItem.IsGardenScissors) {
				HUD.Instance._selected = entity.gameObject;
				// Scissors are spent only when CutRoses managed to store the roses.
				if (CutRoses(entity.gameObject)) {
					activeItem.Use();
					HUD.Instance.itemCountLabel.text = activeItem.value.ToString();
					if (activeItem.value <= 0) {
							UseItemCompleted();
					}
				}
			} else if (activeItem.IsIceMelter) {
				if (entity.IsSnow) {
					RemoveDecoration(entity.gameObject);
				}
			}
			
			break;
				
		case GameEntity.ObjectType.Object_Wolf:
			// The shotgun spends a use before the wolf is shot, so when that was the last use the
			// item is already finished when Shot runs.
			if (activeItem.IsShotgun) {
				activeItem.Use();
				HUD.Instance.itemCountLabel.text = activeItem.value.ToString();
				if (activeItem.value <= 0) {
						UseItemCompleted();
				}
				Wolf wolf = entity.GetComponent<Wolf>();
				wolf.Shot();
			}
			break;
		}
		
		if (consume) {
			activeItem.Use();
			UseItemCompleted();
		}
	}
	
	/// <summary>
	/// Refuses when wooliness is exactly 5.0, grows wool by 5 using the first Insta-Grow found in a
	/// toolshed and makes it the active item. Without one it offers to open the supplies menu.
	/// </summary>
	public void UseInstaGrow(Sheep sheep) {
		if (sheep.wooliness == 5.0f) {
			GameManager.ShowCustomMessage("The wool is already fully grown on this sheep", null, null);
			return;
		}
		
		// First look for a tool
		Item item = Instance.FindInstagrow();
		if (null != item) {
			this.activeItem = item;
			sheep.GrowWool(5);
			AudioManager.GetInstance().PlaySound("17_droppedSpecial");
			if (null != activeItem) {
				activeItem.Use();
			}
			UseItemCompleted();	
			return;
		} else {
		// No instagro in the toolshed
			CustomAlert.confirmBlock ok_delegate = delegate() {
				HUD.Instance.ShowBuildMenu("supplies");
			};
			GameManager.ShowCustomMessage("You don't have any Insta-Grow in your toolshed, do you want to go to the town Supply Store to buy some?",
				ok_delegate, null);
			return;
		}
	}
	
	/// <summary>
	/// Refuses an already invincible sheep, but that check happens only after an elixir has been
	/// found in a toolshed; without one it just offers the supplies menu.
	/// </summary>
	public void UseElixir(Sheep sheep) {
		// First look for a tool
		Item item = Instance.FindElixir();
		if (null != item) {
			if (sheep.isInvincible) {
				HUD.Instance.DisplayMessage("This sheep is already invincible");
			} else {
				sheep.UseElixir();
				item.Use();
				AudioManager.GetInstance().PlaySound("17_droppedSpecial");
				HUD.Instance.SetActiveItem(item);
				UseItemCompleted();
			}
			return;
		} else {
			// No item in the toolshed
			CustomAlert.confirmBlock ok_delegate = delegate() {
				HUD.Instance.ShowBuildMenu("supplies");
			};
			GameManager.ShowCustomMessage("You don't have any Elixir of Life in your toolshed, do you want to buy some?", ok_delegate, null);
			return;
		}
	}
	
	/// <summary>
	/// Cures with the first medicine found in a toolshed and reports the cure quest. HandleUseItem
	/// calls this only for sick sheep, so the sick check is not repeated here.
	/// </summary>
	public void UseMedicine(Sheep sheep) {
		if (null == sheep) {
			return;
		}
		
		// First look for a tool
		Item item = Instance.FindMedicine();
		if (null != item) {
			sheep.Cure();
			item.Use();
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_CureSickSheep, 35, 1);
			AudioManager.GetInstance().PlaySound("17_droppedSpecial");
			HUD.Instance.SetActiveItem(item);
			UseItemCompleted();
			return;
		} else {
			// No item in the toolshed
			CustomAlert.confirmBlock ok_delegate = delegate() {
				HUD.Instance.ShowBuildMenu("supplies");
			};
			
			CustomAlert.cancelBlock cancel_delegate = delegate() {
				return;
			};
			
			GameManager.ShowCustomMessage("You don't have any Medicine in your toolshed, do you want to buy some?",
				ok_delegate, cancel_delegate);
			return;
		}
	}
	
	/// <summary>
	/// Applies the first steroids found in a toolshed. HandleUseItem allows this only for baby
	/// sheep.
	/// </summary>
	public void UseSteroids(Sheep sheep) {
		if (null == sheep) {
			return;
		}
		
		// First look for a tool
		Item item = Instance.FindSteroids();
		if (null != item) {
			sheep.UseSteroids();
			item.Use();
			AudioManager.GetInstance().PlaySound("17_droppedSpecial");
			HUD.Instance.SetActiveItem(item);
			UseItemCompleted();
		} else {
			// No Item in the toolshed
			CustomAlert.confirmBlock ok_delegate = delegate() {
				HUD.Instance.ShowBuildMenu("supplies");
			};
			GameManager.ShowCustomMessage("You don't have any Steroids in your toolshed, do you want to buy some?", ok_delegate, null);
			return;
		}
	}
	
	/// <summary>
	/// Applies the first Elixir of Youth found in a toolshed. HandleUseItem allows this only for
	/// lambs that have not already taken it.
	/// </summary>
	public void UseYouthPotion(Sheep sheep) {	
		if (null == sheep) {
			return;
		}
		
		// First look for a tool
		Item item = Instance.FindYouthPotion();
		if (null != item) {
			sheep.UseYouthPotion();
			item.Use();
			AudioManager.GetInstance().PlaySound("17_droppedSpecial");
			HUD.Instance.SetActiveItem(item);
			UseItemCompleted();
			return;
		} else {
			// No item in the toolshed
			CustomAlert.confirmBlock ok_delegate = delegate() {
				HUD.Instance.ShowBuildMenu("supplies");
			};
			GameManager.ShowCustomMessage("You don't have any Elixir of Youth in your toolshed, do you want to buy some?",	ok_delegate, null);
			return;
		}
	}
	
	/// <summary>
	/// Feeds using the first toolshed item of type 114, the type this method looks up.
	/// </summary>
	public void FeedDog(Dog dog) {
		if (null == dog) {
			return;
		}
		
		// First look for a tool
		Item item = FindToolOfType(114);
		if (null != item) {
			dog.Feed();
			item.Use();
			HUD.Instance.SetActiveItem(item);
			UseItemCompleted();
			return;
		} else {
			// No item in the toolshed
			CustomAlert.confirmBlock ok_delegate = delegate() {
				HUD.Instance.ShowBuildMenu("supplies");
			};
			GameManager.ShowCustomMessage("You don't have any dog food in your toolshed, do you want to buy some?", ok_delegate, null);
			return;
		}
	}
	
	/// <summary>
	/// Checks IsHurt before searching the toolshed, so a healthy dog shows a message and no
	/// medicine is looked up or spent.
	/// </summary>
	public void UseMedicineOnDog(Dog dog) {
		if (null == dog) {
			return;
		}
		
		if (!dog.IsHurt) {
			string msg = dog._name + " is not sick.";
			HUD.Instance.DisplayMessage(msg);
			return;
		}
		
		// First look for a tool
		Item item = Instance.FindMedicine();
		if (null != item) {
			dog.Cure();
			item.Use();
			AudioManager.GetInstance().PlaySound("17_droppedSpecial");
			HUD.Instance.SetActiveItem(item);
			UseItemCompleted();
		} else {
			// No item in the toolshed
			CustomAlert.confirmBlock ok_delegate = delegate() {
				HUD.Instance.ShowBuildMenu("supplies");
			};
			
			CustomAlert.cancelBlock cancel_delegate = delegate() {
				return;
			};
			
			GameManager.ShowCustomMessage("You don't have any medicine in your toolshed, do you want to buy some?", ok_delegate, cancel_delegate);
		}
	}
	
	/// <summary>
	/// Sick or dying sheep cannot be sold. The price is read before the prompt, and the confirm
	/// callback removes the sheep, pays that price, reports the quests and destroys the object.
	/// Both outcomes reset the HUD interaction mode and selection.
	/// </summary>
	public void SellSheep(Sheep sheep) {
		int value = sheep.GetValue();
		
		if (sheep.isSick || sheep.isDying) {
			GameManager.ShowCustomMessage("You can't sell a sick sheep", null, null);
			return;
		}
		
		string msg = "Are you sure you want to sell this sheep for $" + value + "?";
		CustomAlert.confirmBlock ok_delegate = delegate() {
			RemoveSheep(sheep);
			
			HUD.Instance.interactionMode = HUD.InteractionMode.Mode_None;
			HUD.Instance._selected = null;
			AudioManager.GetInstance().PlaySound("12_sellingConfirm");
			PlayerInfo.Instance.AddCash(value);
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_SellItem, 0, 1);
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_EarnMoney, 0, value);
			Destroy(sheep.gameObject);
		};
		
		CustomAlert.cancelBlock cancel_delegate = delegate() {
			HUD.Instance.interactionMode = HUD.InteractionMode.Mode_None;
			HUD.Instance._selected = null;
		};
		
		GameManager.ShowCustomMessage(msg, ok_delegate, cancel_delegate);
		
	}

	/// <summary>
	/// Returns true only for a fully grown rose bush whose new item, type 71, fit into warehouse
	/// storage; that result is what lets HandleUseItem spend the scissors.
	/// </summary>
	public bool CutRoses(GameObject roseBush) {
		Decoration decoration = roseBush.GetComponent<Decoration>();
		if (decoration.IsRoseBush) {
			if (decoration.isFullyGrown()) {
				// Create stuff
				if (Item.CreateAndStoreNewItem(71)) {
					HUD.Instance.DisplayMessage("These lovely roses have been sent to your Warehouse");
					AudioManager.GetInstance().PlaySound("07_sheepShear_02");
					decoration.Cut();
					return true;
				} else {
					HUD.Instance.DisplayMessage("You don't have enough room in your Warehouse to store these roses.");
					return false;
				}
			}
		}	
		return false; /// the rose bush is not mature or not eligible
	}
	
	/// <summary>
	/// Adds a 30 second bell at the patch and calls every sheep within 1000 units of it on the x/y
	/// plane; z is zeroed so depth does not count toward that distance.
	/// </summary>
	public void AddBell(GrassPatch patch) {
		BellObject bellObj = new BellObject();
		bellObj.timeLeft = 30.0f;
		bellObj.pos = patch.transform.position;
		_bells.Add(bellObj);
	
		foreach (GameObject sheepObj in _flock) {
			Sheep sheepPtr = sheepObj.GetComponent<Sheep>();
			Vector3 sheepPos = sheepPtr.transform.position;
			sheepPos.z = 0;

			Vector3 bellPos = patch.transform.position;
			bellPos.z = 0;
			
			if (Vector3.Distance(sheepPos, bellPos) < 1000.0f) {
				sheepPtr.LookForbell();
			}
		}
	}
	
	///Public implementation interface for item use
	/* Bell Point */
	public void OnBellItemUsed(GrassPatch patch) {
		AddBell(patch);
	}
	
	/* Fertilizer Plot */	
	public void FertilizePlot(GrassPatch patch) {
		patch.Fertilize();
		AudioManager.GetInstance().PlaySound("16_fertilizingPlot");
		Instance.AddWaterAnim(patch);
		Grass.Instance.TouchTiles();
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_UseItem, 5, 1);
	}
	
	/* Water Plot */
	public void WaterPatch(GrassPatch patch) {
		patch.Water(Grass.kWATER_NORMAL_BONUS);
		
		AddWaterAnim(patch);
		Grass.Instance.TouchTiles();
		
		
		int mushrand = UnityEngine.Random.Range(0, 100);
		if (mushrand == 50) {
			// Better than steroids , but rarely occurs , 1% chance
			if (UnityEngine.Random.Range(0, 50) %2 == 0) {
				/// give the golden mushroom rarely (1% / 2 = 0.5% chance)
				AddHealthyMushroom(patch.transform.position);		
			} else {
				AddMushroom(patch.transform.position);
			}
		}
		AudioManager.GetInstance().PlaySound("15_wateringPlot");
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_WaterGrass,0, 1);
	}
	
	/// <summary>
	/// The animation is parented to the patch, so it follows the patch and is removed with it.
	/// </summary>
	public void AddWaterAnim(GrassPatch patch) {
		GameObject anim = UnityEngine.Object.Instantiate(waterPrefab);
		anim.transform.position = patch.transform.position;
		anim.transform.SetParent(patch.transform);
	}
	
	public void AddSmokeAnim(Vector3 pos) {
		GameObject anim = UnityEngine.Object.Instantiate(smokePrefab);
		anim.transform.position = pos;
	}
	
	public void AddGunShotAnim(Vector3 pos) {
		GameObject anim = UnityEngine.Object.Instantiate(gunshotPrefab);
		anim.transform.position = pos;
		
	}
	
	/// <summary>
	/// Creates a building or decoration straight at pos and registers it with its list and pathing
	/// at once, with no drag or validity check, unlike StartUnitPlacement.
	/// </summary>
	public GameObject SpawnUnit(int _typeID, int lvl, Vector3 pos) {
		Dictionary<string, object> dict = GameManager.Instance.GetBuildingDefinition(_typeID);
		GameEntity.ItemCategory category = (GameEntity.ItemCategory) syUtils.GetAsInt( dict["category"] );
		
		GameObject newUnit = null;
		// Spawned buildings and decorations go into their lists and into pathing. Any other
		// category leaves newUnit null.
		if (category == GameEntity.ItemCategory.Category_Building) {	// Building
			newUnit = NewBuildingOfType(_typeID, lvl);
			_buildings.Add(newUnit);
		} else  if (category == GameEntity.ItemCategory.Category_Decoration) {
			newUnit = UnityEngine.Object.Instantiate(decorationPrefab);
			newUnit.GetComponent<Decoration>().Init(_typeID, GameManager.GenerateUID());
			_decorations.Add(newUnit);
		}
		newUnit.transform.position = pos;
		// Buildings are inserted with their Building component; everything else is inserted as a
		// plain object.
		if (category == GameEntity.ItemCategory.Category_Building)
			Grass.Instance.pathing.InsertBuilding(newUnit.GetComponent<Building>(), pos);
		else
			Grass.Instance.pathing.InsertItem(newUnit, pos);
		
		return newUnit;
	}

	/// <summary>
	/// Spawns type 134 only when the pathing node at that x/y has no mushroom, so repeated watering
	/// cannot stack mushrooms on one spot.
	/// </summary>
	public void AddHealthyMushroom(Vector3 pos) {
		if (Grass.Instance.pathing.FindNodeAt(new Vector2(pos.x,pos.y)).mushroom <= 0) {
			SpawnUnit(134, 1, pos);
		}
	}
	
	public void AddMushroom(Vector3 pos) {
		if (Grass.Instance.pathing.FindNodeAt(new Vector2(pos.x,pos.y)).mushroom <= 0) {
			SpawnUnit(97, 1, pos);
		}
	}
	
	/// <summary>
	/// Linear search by GameEntity uid. It returns null when nothing matches.
	/// </summary>
	public GameObject GetBuildingWithUID(UInt64 uid) {
		foreach (GameObject buildingObj in _buildings) {
			GameEntity entity = buildingObj.GetComponent<GameEntity>();
			
			if (uid == entity.uid) {
				return buildingObj;
			}
		}
		return null;
	}
	
	public GameObject GetDecorationWithUID(UInt64 uid) {
		foreach (GameObject decorationObj in _decorations) {
			GameEntity entity = decorationObj.GetComponent<GameEntity>();
			
			if (uid == entity.uid) {
				return decorationObj;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Marks the farm as having a wolf, creates it at its starting position, alerts the player and
	/// reschedules the wolf notification. If creation fails only hasWolf has been changed.
	/// </summary>
	public void SpawnWolf() {
		PlayerInfo.Instance.hasWolf = true;
		
		GameObject wolfObj = Wolf.CreateWolf(Wolf.GetStartingPosition());
		if (null == wolfObj) {
			Debug.Log("ERROR: Failed to spawn wolf");
			return;
		}
		
		_wolves.Add(wolfObj);
		
		HUD.Instance.ShowWolfAlert();
		AudioManager.GetInstance().PlaySound("27_wolfHowl_03");
		HUD.Instance.DisplayMessage("A wolf has been spotted on your farm!");
		
		// The previous notification is cancelled using the old wolfLastAppearTime before that
		// field is overwritten. The new value then identifies the notification scheduled below.
		GameManager.Instance.CancelNotification(PlayerInfo.Instance.wolfLastAppearTime);
		
		PlayerInfo.Instance.wolfLastAppearTime = Game.Instance.GetAbsoluteMachineTime();
		// The random wait is stored in wolfWaitTime and also used as the delay of the
		// notification.
		UInt64 nextTime = (UInt64)UnityEngine.Random.Range(10800, 7200);
		PlayerInfo.Instance.wolfWaitTime = nextTime;
		
		string ntext = "A wolf has been spotted on your farm!!! Hurry back to save your sheep!";
		GameManager.ScheduleNotification(ntext, nextTime, PlayerInfo.Instance.wolfLastAppearTime, "27_wolfHowl_02");
		GameManager.Instance.SaveGame();
	}
	
	/// <summary>
	/// Clears the flag and hides the alert; the wolf object itself leaves _wolves only through
	/// RemoveWolf.
	/// </summary>
	public void BanishWolf() {
		PlayerInfo.Instance.hasWolf = false;
		AudioManager.GetInstance().PlaySound("27_wolfHowl_02");
		HUD.Instance.HideWolfAlert();
	}
	
	/// <summary>
	/// Pans to the first wolf in the list and does nothing when there are none.
	/// </summary>
	public void ZoomToWolf() {
		if (_wolves.Count == 0) {
			return;
		}
		
		GameObject wolfObj = _wolves[0];
		
		Camera.main.GetComponent<CameraMovement>().PanTo(wolfObj.transform.position);
	}
	
	/// <summary>
	/// Applies a gift and shows a message naming it. Cash adds _itemID as the amount. A decoration
	/// is placed once the message is dismissed. An item goes into free warehouse or toolshed space.
	/// A sheep appears at the screen centre. Returns false for type 0 or when an item has no room.
	/// </summary>
	public bool ReceiveGift(RequestGiftType _giftType, int _itemID) {
		string sz_gift_typename = string.Empty;	
		string extra_text = string.Empty;
		bool placeDecoration = false;

		if ((int)_giftType == 0) {
			return false;
		}
		
		if (_giftType == RequestGiftType.RequestGift_Cash) {
			sz_gift_typename = _itemID.ToString() + " gold";
			PlayerInfo.Instance.AddCash(_itemID);
			
		} else if(_giftType == RequestGiftType.RequestGift_Decoration) {
			Dictionary<string, object> decdict = GameManager.Instance.GetBuildingDefinition(_itemID);
			sz_gift_typename = decdict["name"].ToString();
			placeDecoration = true;
			extra_text = "Please place it on your farm";
			
			
		} else if(_giftType == RequestGiftType.RequestGift_Item) {
			Dictionary<string, object> itemdict = GameManager.Instance.GetItemDefinition(_itemID);
			sz_gift_typename = itemdict["name"].ToString();
			
			int storageType = syUtils.GetAsInt(itemdict["storage_type"]);
			// Items with storage type 0 get a name but are not created or stored; the gift message
			// is still shown.
			if (0 != storageType) {
				Building availStorage = Instance.CheckAvailableStorage(storageType);
				if (null == availStorage) {
					string storageName = storageType == 1 ? "warehouse" : "toolshed";
					string msg = "You don't have enough space in your " + storageName + " to store this. Build or upgrade a " + storageName + " to get more space";
					GameManager.ShowCustomMessage(msg, null, null);
					return false;
				}
				
				GameObject itemObj = new GameObject();
				itemObj.AddComponent<Item>();
				Item item = itemObj.GetComponent<Item>();
				// A fresh item with a new uid is added straight into the storage building's
				// inventory, so it never enters _items or pathing.
				item.Init(_itemID, 100, GameManager.GenerateUID());
		
				if (storageType == 1) {				// Warehouse Item
					WarehouseBuilding warehouse = availStorage.GetComponent<WarehouseBuilding>();
					warehouse.AddItem(item);
					extra_text = "It is now in your warehouse";
				} else if (storageType == 2) {		// Toolshed item
					ToolsBuilding toolshed = availStorage.GetComponent<ToolsBuilding>();
					toolshed.AddItem(item);
					extra_text = "It is now in your toolshed";
				}
				QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_CollectGift, _itemID, 1);
			}
		} else if (_giftType == RequestGiftType.RequestGift_Sheep) {
			SheepTypeDefinition sheepdict = GameManager.Instance.GetSheepDefinition(_itemID);
			sz_gift_typename = sheepdict.name;
			
			// Unlike most gender rolls in this class, 0 maps to 2 and 1 maps to 1; the split is
			// still even.
			SheepGender gender = (SheepGender) ((UnityEngine.Random.Range(0,2) == 0 ? 2 : 1));
			// Sheep type 1 arrives as a baby lamb; every other type arrives as an adult.
			if (_itemID == 1) {
				Instance.NewBabyLamb(_itemID, gender);
			} else {
				Instance.NewSheep(_itemID, gender);
			}
			extra_text = "It is now on your farm";
		}
		
		
		string msgbody = "You've received a gift of " + sz_gift_typename + "! " + extra_text;
		
		
		// Show an alert which will help players know what happened
		CustomAlert.confirmBlock ok_delegate = delegate() {
			// The decoration is only placed if the game has finished initializing, so a gift
			// accepted during loading shows its message but is not placed.
			if (placeDecoration) {
				if (Instance.isInitialized) {
					StartUnitPlacement(_itemID, 0);
				}
			}
		};

		GameManager.ShowCustomMessage(msgbody, ok_delegate, null);
		return true;
	}
	
	public void AddWidget(GameObject widget) {
		_widgets.Add(widget);
	}
		
	public void RemoveWidget(GameObject widget) {
		_widgets.Remove(widget);
	}
	
	/// <summary>
	/// Returns the nearest building of the type, or null. The capacity filter runs only for a
	/// candidate closer than the best so far, and a skipped one leaves the minimum unchanged. For
	/// example, full at 5 and free at 8 returns the one at 8.
	/// </summary>
	public Building FindClosestBuildingOfType(int _typeID, Vector3 center, bool withCapacity) {
		float minimumDistance = float.MaxValue;
		center.z = 0;
		Building targetBuilding = null;
		foreach (GameObject buildingObj in _buildings) {
			Building building = buildingObj.GetComponent<Building>();
			if (_typeID == building.typeID) {
				Vector3 pos = building.transform.position;
				pos.z = 0;
				float dist = Vector3.Distance(center, pos);
				if (dist < minimumDistance) {
					if (withCapacity && !building.HasCapacity()) {
						continue;
					}
					minimumDistance = dist;
					targetBuilding = building;
				}
			}
		}
		return targetBuilding;
	}
	
	/// <summary>
	/// Stores a farm item in the nearest type 42 building with capacity and starts its move toward
	/// that building. With no room it only shows a message and the item stays where it is.
	/// </summary>
	public void CollectItem(Item item) {
		Debug.Log("CollectItem");
		Building targetBuilding = FindClosestBuildingOfType(42, item.transform.position, true);
		
		if (null == targetBuilding) {
			GameManager.ShowCustomMessage("You don't have any more storage space, build Warehouses or upgrade existing ones.", null, null);
			return;
		}
		
		// we found a warehouse, move item to it
		WarehouseBuilding warehouse = targetBuilding.GetComponent<WarehouseBuilding>();
		warehouse.AddItem(item);
		AudioManager.GetInstance().PlaySound("19_giftRecieved");
		item.MoveToPosition(warehouse.transform.position, 0.25f);
	}
	
	/// <summary>
	/// Adds a sheep of type 11 with a random gender, saves, and then tells the player.
	/// </summary>
	public void AwardSpecialSheep() {
		SheepGender gender = (SheepGender) ((UnityEngine.Random.Range(0,2) > 0)? 2: 1);
		NewSheep(11, gender);
		GameManager.Instance.SaveGame();
		GameManager.ShowCustomMessage("A rare Golden Sheep has been added to your flock!", null, null);
	}

	/// <summary>
	/// Reads the quest's requirement type and item id and points the HUD at whatever satisfies it:
	/// a menu button, the first sheep, or each building whose typeID matches a hard-coded or
	/// required id. Requirement types not listed show no arrow.
	/// </summary>
	public void StartTutorialQuest(int questID) {
		if (null == _highlightedObjects) {
			_highlightedObjects = new List<GameObject>();
		}

		Dictionary<string, object> quest = GameManager.Instance.GetQuestDefinition(questID);
		QuestManager.QuestRequireType req_type = (QuestManager.QuestRequireType) syUtils.GetAsInt( quest["require_type"] );
		int req_itemid = syUtils.GetAsInt( quest["require_itemid"] );
		
		switch (req_type) {
		case QuestManager.QuestRequireType.QuestRequirement_Building:
			HUD.Instance.ShowBuildButtonArrow();
			break;
		case QuestManager.QuestRequireType.QuestRequirement_NameSheep:
			if (null != _flock) {
				if (_flock.Count > 0) {
					HUD.Instance.ShowTutorialArrow(_flock[0]);
				}
			}
			break;

		case QuestManager.QuestRequireType.QuestRequirement_UseItem:
			if (null != _flock) {
				// This points at a sheep only when the required item id is 10.
				if (_flock.Count > 0 && 10 == req_itemid) {
					HUD.Instance.ShowTutorialArrow(_flock[0]);
				}
			}
			break;
		case QuestManager.QuestRequireType.QuestRequirement_HurryBreeding:
			foreach (GameObject obj in _buildings) {
				Building building = obj.GetComponent<Building>();
				if (building.typeID == 45) {
					HUD.Instance.ShowTutorialArrow(building.gameObject);
				}
			}
			break;
		case QuestManager.QuestRequireType.QuestRequirement_UseBuilding:
			// Required item id 40 is handed to the HUD's quest-aware arrow; any other id
			// highlights every owned building with that typeID.
			if (40 == req_itemid) {
				HUD.Instance.ShowTutorialArrowForQuest(req_type, req_itemid, questID);
			} else {
				foreach (GameObject obj in _buildings) {
					Building building = obj.GetComponent<Building>();
					if (building.typeID == req_itemid) {
						HUD.Instance.ShowTutorialArrow(building.gameObject);
					}
				}
			}
			break;
		case QuestManager.QuestRequireType.QuestRequirement_BuyItem:
			HUD.Instance.ShowBuildButtonArrow();
			break;
		case QuestManager.QuestRequireType.QuestRequirement_WaterGrass:
			foreach (GameObject obj in _buildings) {
				Building building = obj.GetComponent<Building>();
				// Points at buildings of type 44, the type that CheckAvailableStorage uses for
				// storage type 2.
				if (building.typeID == 44) {
					HUD.Instance.ShowTutorialArrow(building.gameObject);
				}
			}
			break;
		case QuestManager.QuestRequireType.QuestRequirement_SellItem:
			foreach (GameObject obj in _buildings) {
				Building building = obj.GetComponent<Building>();
				
				if (building.typeID == 42) {
					HUD.Instance.ShowTutorialArrow(building.gameObject);
				}
			}
			break;
		case QuestManager.QuestRequireType.QuestRequirement_BuySheep:
			HUD.Instance.ShowBuySheepArrow();
			break;
		case QuestManager.QuestRequireType.QuestRequirement_CollectGift:
			HUD.Instance.ShowInboxAlert();
			break;
		}
	}
	
	public void EndTutorialQuest(int questID) {
		HUD.Instance.HideTutorialArrow();	
	}
	
	/// <summary>
	/// Schedules one reminder for when the slowest-growing adult sheep's wool is ready; babies are
	/// skipped. The countdown has a floor of 900 seconds, so wool ready in 300 seconds, or already
	/// ready, still gets a 15 minute reminder.
	/// </summary>
	public void ScheduleNotifications(){
		if (!isInitialized) {
			return;
		}
		Debug.Log("ScheduleNotifications");
		ulong maxMatureTime = 0;
		foreach (GameObject sheepObj in _flock) {
			Sheep sheep = sheepObj.GetComponent<Sheep>();

			if (null == sheep) {
				continue;
			}
			
			if (sheep.isBaby) {
				continue;
			}
			ulong matureTime = sheep.GetWoolHarvestTime();
			if (matureTime > maxMatureTime) {
				maxMatureTime = matureTime;
			}
		}
		if (maxMatureTime > 0) {
			string notifyText = "Your sheep's wool has fully grown and is waiting to be sheared!";
			// Checks before subtracting so the unsigned difference cannot wrap around when the
			// harvest time is already past.
			ulong countdowntime = maxMatureTime > GetAbsoluteMachineTime() ? maxMatureTime - GetAbsoluteMachineTime() : 0;
			if (countdowntime < 900) {			// 15 Minutes -- Minimum time
				countdowntime = 900;
			}
			GameManager.ScheduleNotification(notifyText, countdowntime, GetAbsoluteMachineTime(), string.Empty);
		}
	}
}
