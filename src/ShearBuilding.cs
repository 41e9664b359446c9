/*
 * Runs a shearing building that holds sheep up to a per-level capacity, each in its own job of
 * duration 15, keyed by the sheep's UID under "client". AddSheep creates the job, Update moves due
 * jobs to _finishedJobs and sets the ShearingDone status, and Collect releases each finished
 * sheep, drops a wool ball for it, shaves it and clears the list. Running and uncollected finished
 * jobs both count against capacity. Init(dict) and Encode carry both lists under fixed keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShearBuilding : Building
{
	//                   a list of dictionaries
	private List<object> _jobsInProgress;

	//                   a list of dictionaries
	private List<object> _finishedJobs;

	public ShearBuilding()
	{
	}

	public override void Init(int unitTypeID, BuildStatus status, BuildRotation rotation, int level)
	{
		base.Init(unitTypeID, status, rotation, level);

		_jobsInProgress = new List<object>();

		_finishedJobs = new List<object>();
	}

	public override void Init(Dictionary<string, object> dict)
	{
		base.Init(dict);

		object v = null;

		if (dict.TryGetValue("jobs_progress", out v))
		{
			_jobsInProgress = (List<object>)v;
		}

		if (dict.TryGetValue("jobs_finished", out v))
		{
			_finishedJobs = (List<object>)v;
		}
	}

	public override Dictionary<string, object> Encode()
	{

		var dic = base.Encode();

		dic.Add("jobs_progress", _jobsInProgress);

		dic.Add("jobs_finished", _finishedJobs);

		return dic;
	}

	/// <summary>
	/// Uses the same placement as the nursery: the minimum x and y of the collider bounds, z kept,
	/// then the sheep is re-added to pathing.
	/// </summary>
	void ReleaseSheep(GameObject client)
	{
		Vector3 basePos = gameObject.GetComponent<BoxCollider2D>().bounds.min;

		//don't hide in the middle of the building
		Vector3 pos = client.transform.position;
		pos.x = basePos.x;
		pos.y = basePos.y;

		client.GetComponent<Sheep>().ExitBuilding();

		client.transform.position = pos;

		Grass.Instance.pathing.InsertSheep(client, pos);
	}

	/// <summary>
	/// Lets every held sheep go, finished or still running, without dropping wool or shaving it.
	/// </summary>
	public override void OnBulldoze()
	{

		foreach (Dictionary<string, object> job in _finishedJobs)
		{
			ulong clientSheepUID = syUtils.GetAsLong(job["client"]);
			GameObject clientSheep = Game.Instance.GetSheepWithUID(clientSheepUID);

			if (clientSheep != null)
			{
				ReleaseSheep(clientSheep);
			}
		}

		foreach (Dictionary<string, object> job in _jobsInProgress)
		{
			ulong clientSheepUID = syUtils.GetAsLong(job["client"]);
			GameObject clientSheep = Game.Instance.GetSheepWithUID(clientSheepUID);

			if (clientSheep != null)
			{
				ReleaseSheep(clientSheep);
			}
		}
	}

	public override void StartUpgrade()
	{
		Collect();

		base.StartUpgrade();
	}

	/// <summary>
	/// Capacity is read from the definition's levels list at index level - 1, so level 1 uses the
	/// first entry. For example, with capacity 3, two running jobs plus one uncollected finished
	/// job make the building full.
	/// </summary>
	public override bool HasCapacity()
	{
		//Get capacity
		Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(typeID);
		List<object> levels = (List<object>)def["levels"];
		Dictionary<string, object> level_def = (Dictionary<string, object>)levels[level - 1];

		int capacity = syUtils.GetAsInt(level_def["capacity"]);

		if ((_jobsInProgress.Count + _finishedJobs.Count) < capacity)
		{
			return true;
		}

		return false;
	}

	public bool CanAddSheep(Sheep sheep)
	{
		bool ret = false;

		if (HasCapacity() && sheep.wooliness >= 5)
		{
			ret = true;
		}

		return ret;
	}

	/// <summary>
	/// Rejects dying sheep, an upgrading building, a full building, or wool under 5, releasing the
	/// sheep each time. Otherwise it starts a job from the current machine time and saves the game.
	/// Unlike the nursery, each sheep gets its own job at once.
	/// </summary>
	public bool AddSheep(Sheep sheep)
	{
		if (sheep.isDying)
		{
			HUD.Instance.DisplayMessage("You can't do anything with a dying sheep");

			ReleaseSheep(sheep.gameObject);

			return false;
		}

		if (isUpgrading)
		{
			ReleaseSheep(sheep.gameObject);

			HUD.Instance.DisplayMessage("Can't use building while it's upgrading");

			return false;
		}

		if (!HasCapacity())
		{
			HUD.Instance.DisplayMessage("This building can't handle any more sheep! Upgrade to add capacity");

			ReleaseSheep(sheep.gameObject);

			return false;
		}

		if (sheep.wooliness < 5)
		{
			HUD.Instance.DisplayMessage("Wait until wool is fully grown before shearing");

			ReleaseSheep(sheep.gameObject);

			return false;
		}

		var dict = new Dictionary<string, object>();

		dict.Add("client", sheep.uid);

		dict.Add("startTime", Game.Instance.GetAbsoluteMachineTime());

		dict.Add("duration", 15ul); //15 seconds for shearing.

		sheep.EnterBuilding();

		_jobsInProgress.Add(dict);

		//Show job progress
		ShowStatusIcon(BuildStatus.BuildStatus_Shearing);

		AudioManager.GetInstance().PlaySound("07_sheepShear_01");

		GameManager.Instance.SaveGame();

		return true;
	}

	public List<object> GetJobsInProgress()
	{
		return _jobsInProgress;
	}

	public List<object> GetFinishedJobs()
	{
		return _finishedJobs;
	}

	/// <summary>
	/// Processes every finished job in order. Entries that are null, or whose sheep can no longer
	/// be found, are skipped but still cleared with the list. Each found sheep is released before
	/// DropWool and Shave and gives 5 exp from player level 3. The status then follows whether any
	/// jobs are still running.
	/// </summary>
	public void Collect()
	{
		int finishedJobCount = 0;

		if (_finishedJobs.Count > 0)
		{
			for (int i = 0; i < _finishedJobs.Count; ++i)
			{
				Dictionary<string, object> job = (Dictionary<string, object>)_finishedJobs[i];

				if (job == null)
				{
					continue;
				}

				ulong clientUID = syUtils.GetAsLong(job["client"]);

				GameObject client = Game.Instance.GetSheepWithUID(clientUID);

				if (client == null)
				{
					continue;
				}

				ReleaseSheep(client);

				DropWool(client);

				client.GetComponent<Sheep>().Shave();

				finishedJobCount++;

				AudioManager.GetInstance().PlaySound("17_droppedObject");

				if (PlayerInfo.Instance.level >= 3)
				{
					PlayerInfo.Instance.AddExp(5);
				}
			}

			_finishedJobs.Clear();
		}

		if (_jobsInProgress.Count > 0)
		{
			ShowStatusIcon(BuildStatus.BuildStatus_Shearing);

			buildStatus = BuildStatus.BuildStatus_Shearing;
		}
		else
		{
			ShowStatusIcon(BuildStatus.BuildStatus_None);

			buildStatus = BuildStatus.BuildStatus_None;
		}

		// Sent even when the count is 0, for example from StartUpgrade with nothing finished.
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_UseBuilding, typeID, finishedJobCount);
	}

	/// <summary>
	/// Creates a wool ball at the building's position, parented under the scene object named Items.
	/// Its item comes from the sheep's type, or from a fixed ID above 50% dirtiness, and its value
	/// shrinks by half the dirtiness fraction.
	/// </summary>
	public void DropWool(GameObject sheep)
	{
		Sheep sheepData = sheep.GetComponent<Sheep>();

		if (null == sheepData)
		{
			return;
		}

		float dirtiness = sheepData.dirtiness / 100f;

		// Check sheep dirtiness
		int itemID = Sheep.GetWoolItemForSheepTypeID(sheepData.typeID);

		if (dirtiness > 0.5f)
		{
			itemID = 53;
		}

		// Get Wool data
		var itemData = GameManager.Instance.GetItemDefinition(itemID);
		var go = Resources.Load("Prefabs/WoolBall", typeof(GameObject)) as GameObject;

		// Instantiate Wool inside the building?
		GameObject woolBallGo = Instantiate<GameObject>(go);
		Item woolBall = woolBallGo.GetComponentInChildren<Item>();

		woolBall.Init(itemID, syUtils.GetAsInt(itemData["uses"]), GameManager.GenerateUID());

		string icon = System.IO.Path.GetFileNameWithoutExtension(itemData["iconName"].ToString());

		string resPath = "Textures/" + icon;
        
		var graphic = Resources.Load(resPath, typeof(Sprite)) as Sprite;
      

		SpriteRenderer woolBallSpr = woolBallGo.GetComponentInChildren<SpriteRenderer>();
        
		if(woolBallSpr == null)
		{            
			woolBallSpr  = woolBallGo.GetComponentInChildren<SpriteRenderer>();
		}

		woolBallSpr.sprite = graphic;

		float woolValue = woolBall.value;

		// For example, dirtiness 40 gives 0.4, so a value of 100 becomes 100 - 0.4 * 100 / 2 = 80;
		// full dirtiness halves the value.
		woolValue -= dirtiness * woolValue / 2;

		woolBall.value = (int)woolValue;
		
		// Position at sheep
		woolBallGo.transform.position = this.transform.position;
		
		// Find items directory
		GameObject itemsDir = GameObject.Find("Items");
		woolBallGo.transform.SetParent(itemsDir.transform);
		
		woolBallGo.GetComponentInChildren<Animator>().SetTrigger("drop");
	}


	public override bool CanUpgrade()
	{
		// Cant upgrade while there are sheep in progress
		return _jobsInProgress.Count == 0;
	}

	// Update:
	// - check for jobs done 
	public override void Update()
	{

		// Avoid crashing when pressing play in unity inside the game scene
		if (Game.Instance == null)
		{
			return;
		}

		//Check if upgrade is finished
		base.Update();

		// A job is due once machine time reaches startTime + duration, so a job started at 1000 is
		// done from 1015. Stepping i back after RemoveAt keeps the next job from being skipped.
		ulong machineTime = Game.Instance.GetAbsoluteMachineTime();

		// Update jobs in progress
		for (int i = 0; i < _jobsInProgress.Count; ++i)
		{
			Dictionary<string, object> job = (Dictionary<string, object>)_jobsInProgress[i];

			ulong startTime = syUtils.GetAsLong(job["startTime"]);
			ulong duration = syUtils.GetAsLong(job["duration"]);

			if (machineTime >= (startTime + duration))
			{
				//Job done
				_finishedJobs.Add(job);
				_jobsInProgress.RemoveAt(i);

				// The status flips to ShearingDone as soon as any job finishes, even while others
				// still run; Collect sets it again afterwards.
				buildStatus = BuildStatus.BuildStatus_ShearingDone;
				ShowStatusIcon(BuildStatus.BuildStatus_ShearingDone);

				i--;
			}
		}
	}
	
	/// <summary>
	/// A sheep counts as inside from AddSheep until Collect clears its finished job.
	/// </summary>
	public bool IsSheepInBuilding(ulong sheepID)
	{
		foreach (Dictionary<string, object> job in _jobsInProgress)
		{
			if (syUtils.GetAsLong(job["client"]) == sheepID)
				return true;
		}
        
		foreach (Dictionary<string, object> job in _finishedJobs)
		{
			if (syUtils.GetAsLong(job["client"]) == sheepID)
				return true;
		}

		return false;
	}	
}
