/*
 * Each placed building is a Unity component whose state is filled either from a saved dictionary
 * or from explicit values, and can be written back out through Encode using the same keys. Both
 * Init overloads funnel into _Init, which loads the level- and rotation-specific sprite and
 * shadow, sizes the collider and shows a status icon. Upgrades run on timestamps: StartUpgrade
 * stamps a start time and duration, and Update calls EndUpgrade once machine time passes their
 * sum. EndUpgrade then raises the level and re-runs _Init. Update also re-sorts every child sprite
 * each frame by screen height.
 */
using System.Collections.Generic;
using UnityEngine;

public class Building : GameEntity
{
	public enum BuildRotation
	{
		Rotate_L,
		Rotate_R
	}

	public enum BuildingType
	{
		BuildingType_Barn        = 1,
		BuildingType_Storage     = 42,
		BuildingType_Shearing    = 40,
		BuildingType_Supplies    = 37,
		BuildingType_PostOffice  = 33,
		BuildingType_Fairground  = 30,
		BuildingType_Church      = 27,
		BuildingType_TownHall    = 24,
		BuildingType_Trading     = 34,
		BuildingType_Bath        = 43,
		BuildingType_Tools       = 44,
		BuildingType_Nursery     = 45
	};

	/// <summary>
	/// Found in Awake from a child named "shadow"; both Init overloads and _Init dereference it, so
	/// that child must exist.
	/// </summary>
	private SpriteRenderer shadow;
	private GameObject statusIcon;
	private int _level;
	private BuildStatus _buildStatus;
	public BuildRotation _rotate;
	/// <summary>
	/// Start of the current upgrade in the time base of Game.GetAbsoluteMachineTime. It also keys
	/// the scheduled notification that EndUpgrade cancels. It is zero when no upgrade is running.
	/// </summary>
	public ulong buildStartTimeStamp;
	public ulong buildDuration;

	public int level
	{
		get
		{
			return _level;
		}
		set
		{
			_level = value;
		}
	}

	/// <summary>
	/// True exactly while an upgrade is in progress, since StartUpgrade sets BuildStatus_Building
	/// and EndUpgrade replaces it with BuildStatus_Complete.
	/// </summary>
	public bool isUpgrading
	{
		get
		{
			return _buildStatus == BuildStatus.BuildStatus_Building;
		}
	}

	public BuildStatus buildStatus
	{
		get
		{
			return _buildStatus;
		}
		set
		{
			_buildStatus = value;
		}
	}
	
	// Startup
	void Awake()
	{
		shadow = transform.FindChild ("shadow").GetComponent<SpriteRenderer>();
	}

    public virtual void OnBulldoze()
    {

    }

	public virtual void Init (Dictionary<string, object> dict)
	{
		// Every key read here must be present, since the dictionary indexer throws on a missing
		// key. The keys match those written by Encode, except pos_z, which is not read, so the
		// object keeps its current z.
		uid = syUtils.GetAsLong (dict ["uid"]);
		typeID = syUtils.GetAsInt (dict ["typeid"]);
		float x = syUtils.GetAsFloat (dict ["pos_x"]);
		float y = syUtils.GetAsFloat (dict ["pos_y"]);
		gameObject.transform.position = new Vector3 (x, y, gameObject.transform.position.z);
		_buildStatus = (BuildStatus)syUtils.GetAsInt (dict ["build_status"]);
		_rotate = (BuildRotation)syUtils.GetAsInt (dict ["rotation"]);
		_level = syUtils.GetAsInt (dict ["level"]);
		buildStartTimeStamp = syUtils.GetAsLong (dict ["build_start"]);
		buildDuration = syUtils.GetAsLong (dict ["build_duration"]);

		ulong currentTime = Game.Instance.GetAbsoluteMachineTime();
		// A saved start later than the current machine time is pulled back to now, so the upgrade
		// then runs for its full buildDuration from this point.
		if (buildStartTimeStamp > currentTime)
		{
			buildStartTimeStamp = currentTime;
		}

		// Set the sprite
		shadow.sprite = null;
		statusIcon = null;
		_Init ();
	}

	public virtual void Init (int unitTypeID, BuildStatus status, BuildRotation rotation, int level)
	{
		// Creates a fresh building with a new uid and no upgrade timing. Its position is left
		// wherever the object already is.
		uid = GameManager.GenerateUID ();
		typeID = unitTypeID;
		_buildStatus = status;
		_rotate = rotation;
		_level = level;
		buildStartTimeStamp = 0;
		buildDuration = 0;
		
		// Set the sprite
		shadow.sprite = null;
		statusIcon = null;
		_Init ();
	}

	public virtual Dictionary<string, object> Encode()
	{
		return new Dictionary<string, object>(){
			{"uid", uid},
			{"typeid", typeID},
			{"pos_x", gameObject.transform.position.x},
			{"pos_y", gameObject.transform.position.y},
			{"pos_z", gameObject.transform.position.z},
			{"build_status", (int)buildStatus},
			{"rotation", (int)_rotate},
			{"level", _level},
			{"build_start", buildStartTimeStamp},
			{"build_duration", buildDuration}};
	}

	private void _Init()
	{
		type = ObjectType.Object_Building;
		if (typeID > 0)
		{
			Dictionary<string, object> dict = GameManager.Instance.GetBuildingDefinition (typeID);
			string suffix = _rotate == BuildRotation.Rotate_L ? "L" : "R";
			// The sprite path is built from the definition's texture name, the level and the
			// rotation: a texture "tex" at level 2 rotated right loads "Textures/tex_lv2_R", and
			// its shadow "Textures/tex_lv2_Rs".
			string textureName = dict["texture"].ToString () + "_lv" + level.ToString () + "_" + suffix;
			string tex = "Textures/" + textureName;
			Sprite sprite = Resources.Load (tex, typeof(Sprite)) as Sprite;
			if (sprite != null) 
			{
				gameObject.GetComponent<SpriteRenderer>().sprite = sprite;
				
				//Update the collider - default to sprite size.
				BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D> ();
				// The collider defaults to the sprite's bounds, so it matches whichever level and
				// rotation sprite was just loaded.
				collider.size = sprite.bounds.size;
				// Centred on the sprite, so the collider covers it whatever its pivot.
				collider.offset = sprite.bounds.center;
				
				//Check for a manual size - in units
				if (dict.ContainsKey("aabb_unity"))
				{
					// An "aabb_unity" entry overrides that default: its first element is the
					// centre [x, y] used as the offset, and its second element is the size [w, h].
					List<object> aabb = (List<object>)dict["aabb_unity"];
					List<object> center = (List<object>)aabb[0];
					List<object> size = (List<object>)aabb[1];
					collider.size = new Vector2(syUtils.GetAsFloat(size[0]), syUtils.GetAsFloat(size[1]));
					collider.offset = new Vector2(syUtils.GetAsFloat(center[0]), syUtils.GetAsFloat(center[1]));
				}
			} 
			else 
			{
				Debug.Log("Error: can't load sprite");
			}
			
			//Also try shadow
			textureName += "s";
			if (textureName.Length > 0)
			{
				tex = "Textures/" + textureName;
				sprite = Resources.Load (tex, typeof(Sprite)) as Sprite;
				if (sprite != null) 
				{
					shadow.sprite = sprite;
					
					//Center shadow on building
					Bounds buildingBounds = gameObject.GetComponent<SpriteRenderer>().bounds;
					Vector3 pos = shadow.gameObject.transform.position;
					pos.x = gameObject.transform.position.x;
					// Centres the shadow horizontally on the building and drops it by half the
					// sprite's half-height, which is a quarter of its full height, below the
					// building's position.
					pos.y = gameObject.transform.position.y - buildingBounds.extents.y / 2.0f;
					shadow.gameObject.transform.position = pos;
					
				}
				else
				{
					Debug.Log ("Error: can't load sprite");
				}
			}
			
			// Called last so that the icon height, which ShowStatusIcon takes from the collider,
			// uses the size just set above.
			ShowStatusIcon (buildStatus);
		}
	}

	public void HideStatusIcon()
	{
		if (statusIcon != null)
		{
			statusIcon.SetActive (false);
		}
	}

	public void EndUpgrade()
	{
		// The notification is cancelled by its start timestamp before that timestamp is zeroed,
		// because StartUpgrade scheduled it under that value.
		GameManager.Instance.CancelNotification (buildStartTimeStamp);
		buildStatus = GameEntity.BuildStatus.BuildStatus_Complete;
		buildDuration = 0;
		buildStartTimeStamp = 0;
		AudioManager.GetInstance ().PlaySound ("17_droppedSpecial");
		HideStatusIcon();
		// The level rises before _Init so the next level's sprite and collider load. The quest
		// system is then told about the new level, not the old one.
		_level += 1;
		_Init ();
		QuestManager.Instance.Notify (QuestManager.QuestRequireType.QuestRequirement_BuildingAtLevel, typeID, _level);

		// Save game
		GameManager.Instance.SaveGame ();
	}
	
	// Update is called once per frame
	public virtual void Update () {

		if (null == Game.Instance) {
			return;
		}

		ulong currentTime = Game.Instance.GetAbsoluteMachineTime();

		//Update construction if upgrading
		if (buildStatus == BuildStatus.BuildStatus_Building && currentTime > buildStartTimeStamp + buildDuration)
		{
			EndUpgrade();
		}
		
		//Update sorting order
		int sortOrder = (int)Camera.main.WorldToScreenPoint(transform.position).y * -1;
		GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
		SpriteRenderer[] components = GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer c in components)
		{
			c.sortingOrder = sortOrder;
		}
	}

	public virtual bool HasCapacity()
	{
		return true;
	}

	public void ShowStatusIcon(BuildStatus status)
	{
		// UnityEngine.Object's bool conversion treats an already destroyed icon as false. Any
		// previous icon is removed before a new one is made, so at most one exists.
		if (statusIcon)
		{
			Destroy(statusIcon);
			statusIcon = null;
		}
		
		// BuildStatus_Complete creates no icon, and any status not listed below also leaves
		// statusIcon null after the destroy above.
		if (status == BuildStatus.BuildStatus_Complete)
		{
			HideStatusIcon();
		}
		else if (status == BuildStatus.BuildStatus_Building)
		{
			GameObject icon = Resources.Load ("Prefabs/ConstructionIconPrefab") as GameObject;
			statusIcon = Instantiate (icon);
		}
		else if (status == BuildStatus.BuildStatus_Shearing)
		{
			GameObject icon = Resources.Load ("Prefabs/ShearIconPrefab") as GameObject;
			statusIcon = Instantiate (icon);
		}
		else if (status == BuildStatus.BuildStatus_ShearingDone)
		{
			statusIcon = new GameObject();
			Sprite sprite = Resources.Load ("Textures/icon_shear_done", typeof(Sprite)) as Sprite;
			statusIcon.AddComponent<SpriteRenderer> ();
			statusIcon.GetComponent<SpriteRenderer>().sprite = sprite;
			statusIcon.GetComponent<SpriteRenderer>().sortingLayerName = "world";
			statusIcon.GetComponent<SpriteRenderer>().sortingOrder = 2;
		}
		else if (status == BuildStatus.BuildStatus_Sleeping)
		{
			GameObject icon = Resources.Load ("Prefabs/SleepIconPrefab") as GameObject;
			statusIcon = Instantiate (icon);
		}
		else if (status == BuildStatus.BuildStatus_Bathing)
		{
			statusIcon = new GameObject();
			Sprite sprite = Resources.Load ("Textures/emoticon_bath", typeof(Sprite)) as Sprite;
			statusIcon.AddComponent<SpriteRenderer> ();
			statusIcon.GetComponent<SpriteRenderer>().sprite = sprite;
			statusIcon.GetComponent<SpriteRenderer>().sortingLayerName = "world";
			statusIcon.GetComponent<SpriteRenderer>().sortingOrder = 2;
		}
		else if (status == BuildStatus.BuildStatus_MaleNeeded)
		{
			statusIcon = new GameObject();
			Sprite sprite = Resources.Load ("Textures/emoticon_male", typeof(Sprite)) as Sprite;
			statusIcon.AddComponent<SpriteRenderer> ();
			statusIcon.GetComponent<SpriteRenderer>().sprite = sprite;
			statusIcon.GetComponent<SpriteRenderer>().sortingLayerName = "world";
			statusIcon.GetComponent<SpriteRenderer>().sortingOrder = 2;
		}
		else if (status == BuildStatus.BuildStatus_FemaleNeeded)
		{
			statusIcon = new GameObject();
			Sprite sprite = Resources.Load ("Textures/emoticon_female", typeof(Sprite)) as Sprite;
			statusIcon.AddComponent<SpriteRenderer> ();
			statusIcon.GetComponent<SpriteRenderer>().sprite = sprite;
			statusIcon.GetComponent<SpriteRenderer>().sortingLayerName = "world";
			statusIcon.GetComponent<SpriteRenderer>().sortingOrder = 2;
		}
		else if (status == BuildStatus.BuildStatus_Breeding)
		{
			GameObject icon = Resources.Load ("Prefabs/LoveIconPrefab") as GameObject;
			statusIcon = Instantiate (icon);
		}
		else if (status == BuildStatus.BuildStatus_BreedingDone)
		{
			statusIcon = new GameObject();
			Sprite sprite = Resources.Load ("Textures/emoticon_baby", typeof(Sprite)) as Sprite;
			statusIcon.AddComponent<SpriteRenderer> ();
			statusIcon.GetComponent<SpriteRenderer>().sprite = sprite;
			statusIcon.GetComponent<SpriteRenderer>().sortingLayerName = "world";
			statusIcon.GetComponent<SpriteRenderer>().sortingOrder = 2;
		}
		else if (status == BuildStatus.BuildStatus_BreedingFailed)
		{
			statusIcon = new GameObject();
			Sprite sprite = Resources.Load ("Textures/emoticon_heartbreak", typeof(Sprite)) as Sprite;
			statusIcon.AddComponent<SpriteRenderer> ();
			statusIcon.GetComponent<SpriteRenderer>().sprite = sprite;
			statusIcon.GetComponent<SpriteRenderer>().sortingLayerName = "world";
			statusIcon.GetComponent<SpriteRenderer>().sortingOrder = 2;
		}

		if (statusIcon != null)
		{
			statusIcon.SetActive (true);
			// The icon is parented to the building and placed half the collider's height above the
			// building's position.
			statusIcon.transform.SetParent(gameObject.transform);
			Vector3 position = gameObject.transform.position;
			BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D>();
			position.y += collider.size.y / 2.0f;
			statusIcon.transform.position = position;
		}
	}

	public virtual int GetCapacity()
	{
		Dictionary<string, object> dict = GameManager.Instance.GetBuildingDefinition (typeID);
		List<object> levelData = (List<object>)dict ["levels"];
		// Levels are 1-based against the list: level 1 reads entry 0. A level of 0 or above the
		// list length makes the index throw.
		Dictionary<string, object> level_data = (Dictionary<string, object>)levelData [level - 1];
		return syUtils.GetAsInt (level_data ["capacity"]);
	}

	public ulong GetBuildEndTime()
	{
		return buildStartTimeStamp + buildDuration;
	}

	public virtual bool CanUpgrade()
	{
		return true;
	}
	
	public virtual void StartUpgrade()
	{
		// Get the building level data
		Dictionary<string, object> dict = GameManager.Instance.GetBuildingDefinition (typeID);
		int numLevels = syUtils.GetAsInt (dict ["level_count"]);

		// At the final level nothing changes: no status, timing or notification is set.
		if (level == numLevels) {
			// fully upgraded
			return;
		}

		List<object> levelData = (List<object>)dict ["levels"];
		// Because levels are 1-based, entry [level] holds the data for the next level, whose
		// buildTime becomes the duration. For example, level 2 reads entry 2, the third level's
		// data.
		Dictionary<string, object> level_data = (Dictionary<string, object>)levelData [level];
		buildDuration = syUtils.GetAsLong (level_data ["buildTime"]);
		buildStartTimeStamp = Game.Instance.GetAbsoluteMachineTime();
		buildStatus = GameEntity.BuildStatus.BuildStatus_Building;
		ShowStatusIcon (GameEntity.BuildStatus.BuildStatus_Building);
		string message = dict["name"] + " has been upgraded.";
		// The start timestamp passed here is the value EndUpgrade later uses to cancel this
		// notification.
		GameManager.ScheduleNotification (message, buildDuration, buildStartTimeStamp, "03_ui_levelUp.wav");
	}
	
	public void SetRotation(BuildRotation rotate)
	{
		// Reloading happens only on an actual change, because _Init reloads sprites and rebuilds
		// the status icon.
		if (_rotate != rotate)
		{
			_rotate = rotate;
			_Init();
		}
	}

	public Vector2 dimensions
	{
		get
		{
			// Returns the collider size, which is either the sprite bounds or the definition's
			// "aabb_unity" override set in _Init.
			BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D>();
			return collider.size;
		}
	}

	public bool IsToolshed()
	{
		return typeID == (int)BuildingType.BuildingType_Tools;
	}

	public bool IsWarehouse()
	{
		return typeID == (int)BuildingType.BuildingType_Storage;
	}
}
