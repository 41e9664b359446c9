/*
 * Runs a breeding building that takes two adult sheep one at a time, holds them while a timed job
 * runs, and on collection releases them with a lamb or without one. AddSheep stores the first
 * sheep in _currentJob and sets the build status to ask for the other gender. The second sheep
 * triggers StartCurrentJob, which decides the lamb up front, stores its encoded form in the job
 * and moves the job into _jobsInProgress. Update moves due jobs to _finishedJobs through
 * FinishBreeding, and Collect releases the pair, spawns the stored lamb and clears that list.
 * Init(dict) and Encode carry all of this state under fixed keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class NurseryBuilding : Building
{
	/// <summary>
	/// Pending job for a pair still being assembled. It holds the "client1" sheep UID and then
	/// "client2"; it is null when no sheep is waiting. StartCurrentJob adds "startTime", "duration"
	/// and possibly "baby", hands the job off, and sets this field back to null.
	/// </summary>
	private Dictionary<string, object> _currentJob;
	/// <summary>
	/// One item ID per booster slot, with 0 marking an empty slot; a new building gets four slots.
	/// SetBoosterSlot never changes the count, and Sheep.Mate receives the whole list.
	/// </summary>
	private List<int> _boosters;
	//                    a list of dictionaries
	private List<object> _jobsInProgress;

	//                   a list of dictionaries
	private List<object> _finishedJobs;

	public NurseryBuilding()
	{
	}

	/// <summary>
	/// A fresh building starts with empty job lists and four empty booster slots; _currentJob stays
	/// null.
	/// </summary>
	public override void Init(int unitTypeID, BuildStatus status, BuildRotation rotation, int level)
	{

		base.Init(unitTypeID, status, rotation, level);

		_jobsInProgress = new List<object>();

		_finishedJobs = new List<object>();

		_boosters = new List<int>();

		for (int i = 0; i < 4; ++i)
		{
			_boosters.Add(0);
		}
	}

	/// <summary>
	/// Restores saved state, and a missing job list becomes an empty list. Boosters come back
	/// either as the List&lt;int&gt; that Encode stored, or as a List&lt;object&gt; of numbers that
	/// are each converted with syUtils.GetAsInt. With no "boosters" key, four empty slots are
	/// created, but an empty saved list leaves zero slots, so SetBoosterSlot then ignores every
	/// slot.
	/// </summary>
	public override void Init(Dictionary<string, object> dict)
	{
		base.Init(dict);

		_jobsInProgress = new List<object>();

		_finishedJobs = new List<object>();
    
		object v = null;

		if (dict.TryGetValue("jobs_progress", out v))
		{
			_jobsInProgress = (List<object>)v;
		}

		if (dict.TryGetValue("jobs_finished", out v))
		{
			_finishedJobs = (List<object>)v;
		}
    
		// Cleared explicitly so that a saved record without "current_job" leaves no pending sheep
		// behind.
		_currentJob = null;

		if (dict.ContainsKey("current_job"))
		{
			_currentJob = (Dictionary<string, object>)dict["current_job"];
		}

		_boosters = new List<int>();

		if (dict.ContainsKey("boosters"))
		{
			if (dict["boosters"].GetType() == typeof(List<int>))
			{
				_boosters = (List<int>)dict["boosters"];
			}
			else
			{
				List<object> slots = (List<object>)dict["boosters"];

				if (slots != null)
				{
					foreach (var slot in slots)
					{
						int itemID = syUtils.GetAsInt(slot);
						_boosters.Add(itemID);
					}
				}
			}
		}
		else
		{
			for (int i = 0; i < 4; ++i)
			{
				_boosters.Add(0);
			}
		}
	}

	/// <summary>
	/// Writes the job state under the same keys Init(dict) reads. "current_job" is written even
	/// when it is null, and Init(dict) reads it back as null. The lists are added by reference.
	/// </summary>
	public override Dictionary<string, object> Encode()
	{

		var dic = base.Encode();

		dic.Add("jobs_progress", _jobsInProgress);

		dic.Add("jobs_finished", _finishedJobs);

		dic.Add("current_job", _currentJob);

		dic.Add("boosters", _boosters);

		return dic;
	}

	/// <summary>
	/// Returns the live list, so a caller's changes alter the slots directly.
	/// </summary>
	public List<int> GetBoosterSlots()
	{
		return _boosters;
	}

	/// <summary>
	/// Puts itemID in a slot, or clears the slot when itemID is 0. An out-of-range slot is ignored
	/// silently, and an ID already held by any slot is refused with a message. The new item is
	/// taken out of the warehouse, and a different old item is rebuilt as a fresh Item and placed
	/// in storage matching its definition's storage_type.
	/// </summary>
	public void SetBoosterSlot(int slotID, int itemID)
	{
		if (slotID < 0 || slotID >= _boosters.Count)
		{
			return;
		}

		int oldValue = _boosters[slotID];

		if (itemID != 0)
		{
			// The loop includes slotID itself, so setting a slot to the item it already holds is
			// also refused with the message.
			for (int i = 0; i < _boosters.Count; ++i)
			{
				if (_boosters[i] == itemID)
				{
					GameManager.ShowCustomMessage("You can only use one of each type of booster at a time.", null, null);
					return;
				}
			}
		}

		// check for good or bad genes so the player doesn't use both male and female goodies with the same sheep, then have a mismatched gender for no reason
		if (itemID == 109 || itemID == 110)
		{
			// IDs 109 and 110 exclude each other. For example, slotting 109 while any slot holds
			// 110 is refused, and the reverse is refused too.
			if (itemID == 109 && HasMaleBooster)
			{
				GameManager.ShowCustomMessage("You can only set one male or female booster", null, null);
				return;
			}
			else if (itemID == 110 && HasFemaleBooster)
			{
				GameManager.ShowCustomMessage("You can only set one male or female booster", null, null);
				return;
			}
		}
        
		// the selected item will be destroyed and the old one should be stored someplace
		if (itemID > 0)
		{
			// Removes one warehouse item of the new type through SellItem(..., false) before the
			// old booster is stored back.
			Item i = Game.Instance.FindWarehouseItemOfType(itemID);
			Game.Instance.SellItem(i, false);
		}

		// store away the stuff that we took out
		if (oldValue > 0 && oldValue != itemID)
		{
			var def = GameManager.Instance.GetItemDefinition(oldValue);
			// With storage_type 0, the old booster is not stored anywhere and simply leaves the
			// slot; 1 picks the warehouse and 2 the tools building below.
			int storageType = syUtils.GetAsInt(def["storage_type"]);
            
			if (storageType != 0)
			{
				Building building = Game.Instance.CheckAvailableStorage(storageType);
            
				// With no free storage this returns before the slot changes, so the old booster
				// stays in it. A new item taken out above has freed its space, so this happens only
				// when a slot is cleared.
				if (!building)
				{
					string bldgName = storageType == 1 ? "warehouse" : "toolshed";

					string msg = "You don't have enough space in your " + bldgName + " to store this. Build or upgrade a " + bldgName + " to get more space";
					GameManager.ShowCustomMessage(msg, null, null);
					return;
				}
            
				// make new item object
				GameObject go = new GameObject();
				go.AddComponent<Item>();
            
				Item item = go.GetComponent<Item>();
				// Built with 100 as the second Init argument and a new UID, not from the state of
				// the item that was in the slot.
				item.Init(oldValue, 100, GameManager.GenerateUID());
            
				if (storageType == 1)
				{
					building.GetComponent<WarehouseBuilding>().AddItem(item);
				}
				else if (storageType == 2)
				{
					building.GetComponent<ToolsBuilding>().AddItem(item);
				}
			}
		}

		// change value
		_boosters[slotID] = itemID;
	}

	/// <summary>
	/// Moves the sheep to the minimum x and y of the building's collider bounds while keeping its
	/// z. The sheep then leaves the building and is re-registered with the grass pathing at that
	/// spot. Every rejection path in AddSheep and bulldozing use this.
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
	/// Sheep in finished and running jobs are set free, and so is a sheep waiting alone in
	/// _currentJob.
	/// </summary>
	public override void OnBulldoze()
	{
		if (_currentJob != null && _currentJob.ContainsKey("client1"))
		{
			GameObject waitingSheep = Game.Instance.GetSheepWithUID(syUtils.GetAsLong(_currentJob["client1"]));

			if (waitingSheep != null)
			{
				ReleaseSheep(waitingSheep);
			}
		}

		foreach (Dictionary<string, object> job in _finishedJobs)
		{
			if (job.ContainsKey("client1"))
			{
				ulong ownerSheepUID = syUtils.GetAsLong(job["client1"]);

				// A UID of 0 counts as no sheep, so no lookup is made.
				if (ownerSheepUID > 0)
				{
					GameObject ownerSheep = Game.Instance.GetSheepWithUID(ownerSheepUID);

					if (ownerSheep != null)
					{
						ReleaseSheep(ownerSheep);
					}
				}
			}

			if (job.ContainsKey("client2"))
			{
				ulong client2SheepUID = syUtils.GetAsLong(job["client2"]);

				if (client2SheepUID > 0)
				{
					GameObject client2Sheep = Game.Instance.GetSheepWithUID(client2SheepUID);

					if (client2Sheep != null)
					{
						ReleaseSheep(client2Sheep);
					}
				}
			}
		}

		foreach (Dictionary<string, object> job in _jobsInProgress)
		{
			if (job.ContainsKey("client1"))
			{
				ulong ownerSheepUID = syUtils.GetAsLong(job["client1"]);

				if (ownerSheepUID > 0)
				{
					GameObject ownerSheep = Game.Instance.GetSheepWithUID(ownerSheepUID);

					if (ownerSheep != null)
					{
						ReleaseSheep(ownerSheep);
					}
				}
			}

			if (job.ContainsKey("client2"))
			{
				ulong client2SheepUID = syUtils.GetAsLong(job["client2"]);

				if (client2SheepUID > 0)
				{
					GameObject client2Sheep = Game.Instance.GetSheepWithUID(client2SheepUID);

					if (client2Sheep != null)
					{
						ReleaseSheep(client2Sheep);
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects any finished result first, so the pair and lamb leave before the upgrade begins;
	/// Collect returns at once when nothing is finished.
	/// </summary>
	public override void StartUpgrade()
	{
		Collect();
    
		base.StartUpgrade();
	}

	/// <summary>
	/// Full while a job runs, or when the pending job already holds two sheep: one pair breeds at a
	/// time.
	/// </summary>
	public override bool HasCapacity()
	{
		if (_jobsInProgress.Count > 0)
		{
			return false;
		}

		if (_currentJob != null)
		{
			ulong client1Sheep = 0;
			ulong client2Sheep = 0;
      
			if (_currentJob.ContainsKey("client1"))
			{
				client1Sheep = syUtils.GetAsLong(_currentJob["client1"]);
			}
      
			if (_currentJob.ContainsKey("client2"))
			{
				client2Sheep = syUtils.GetAsLong(_currentJob["client2"]);
			}
      
			// A pending job holding only one sheep still has room for its partner.
			if (client1Sheep > 0 && client2Sheep > 0)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Checks only capacity, age, and whether the status asks for this sheep's gender. With any
	/// other status, such as None, this returns false even though AddSheep would accept either
	/// gender then.
	/// </summary>
	public bool CanAddSheep(Sheep sheep)
	{
		bool ret = false;

		if (HasCapacity() && !sheep.isBaby)
		{
			bool statusMatch = ((buildStatus == BuildStatus.BuildStatus_FemaleNeeded &&
			                     sheep.gender == SheepGender.Gender_Female) ||
			                    (buildStatus == BuildStatus.BuildStatus_MaleNeeded && sheep.gender == SheepGender.Gender_Male));

			if (statusMatch)
			{
				ret = true;
			}
		}

		return ret;
	}

	public bool IsBreeding
	{
		get { return _jobsInProgress.Count > 0; }
	}

	/// <summary>
	/// Adds a sheep to the pending pair, or turns it away through ReleaseSheep and returns false.
	/// The checks run in order: dying, sick, upgrading, capacity, baby, then gender. A finished
	/// result is collected before the gender check, so its Done or Failed status no longer decides
	/// who may enter. The second accepted sheep starts the job at once.
	/// </summary>
	public bool AddSheep(Sheep sheep)
	{
		if (sheep.isDying)
		{
			HUD.Instance.DisplayMessage("You can't do anything with a dying sheep");

			ReleaseSheep(sheep.gameObject);

			return false;
		}

		if (sheep.isSick)
		{
			HUD.Instance.DisplayMessage("Can't breed a sick sheep. Buy medicine from the Supplies Store to cure it first.");

			ReleaseSheep(sheep.gameObject);

			return false;
		}

		if (isUpgrading)
		{
			HUD.Instance.DisplayMessage("Can't use building while it's upgrading");

			ReleaseSheep(sheep.gameObject);

			return false;
		}

		// This rejection is the only one that shows no message.
		if (!HasCapacity())
		{
			ReleaseSheep(sheep.gameObject);

			return false;
		}

		if (sheep.isBaby)
		{
			HUD.Instance.DisplayMessage("Baby lambs can't be bred.");

			ReleaseSheep(sheep.gameObject);

			return false;
		}

		// auto collect first?
		if (buildStatus == BuildStatus.BuildStatus_BreedingDone || buildStatus == BuildStatus.BuildStatus_BreedingFailed)
		{
			Collect();
		}

		if (buildStatus == BuildStatus.BuildStatus_FemaleNeeded && sheep.gender == SheepGender.Gender_Male)
		{
			HUD.Instance.DisplayMessage("A female sheep is needed here");
			ReleaseSheep(sheep.gameObject);

			return false;
		}
		else
		{
			if (buildStatus == BuildStatus.BuildStatus_MaleNeeded && sheep.gender == SheepGender.Gender_Female)
			{
				HUD.Instance.DisplayMessage("A male sheep is needed here");

				ReleaseSheep(sheep.gameObject);

				return false;
			}
		}

		// For the first sheep, the status asks for the other gender, such as FemaleNeeded for
		// a male. Through CanAddSheep's match, the second sheep must then be of that gender.
		if (_currentJob == null)
		{
			// make new job
			_currentJob = new Dictionary<string, object>();
			_currentJob.Add("client1", sheep.uid);
			sheep.EnterBuilding();

			// update status accordingly
			buildStatus = sheep.gender == SheepGender.Gender_Male
				? BuildStatus.BuildStatus_FemaleNeeded
				: BuildStatus.BuildStatus_MaleNeeded;
			ShowStatusIcon(buildStatus);
		}
		else
		{
			// _currentJob normally already holds client1 here, so this sheep becomes client2.
			if (!_currentJob.ContainsKey("client1"))
			{
				_currentJob.Add("client1", sheep.uid);
			}
			else if (!_currentJob.ContainsKey("client2"))
			{
				_currentJob.Add("client2", sheep.uid);
			}

			sheep.EnterBuilding();

			// hide status icons, job progress bar will show
			ShowStatusIcon(BuildStatus.BuildStatus_None);

			// we have two sheeps, lets get started
			StartCurrentJob();
		}

		return true;
	}

	/// <summary>
	/// This getter and the two below return the live collections, so callers see and can change the
	/// building's own state.
	/// </summary>
	public List<object> GetJobsInProgress()
	{
		return _jobsInProgress;
	}

	public List<object> GetFinishedJobs()
	{
		return _finishedJobs;
	}

	public Dictionary<string, object> GetCurrentJob()
	{
		return _currentJob;
	}

	/// <summary>
	/// Handles only the first finished job, then clears the whole list. Boosters are zeroed and the
	/// pair is released: the male goes to the collider's lower corner, while the female and the
	/// lamb are scattered near its right edge. The lamb is spawned from the job's stored "baby"
	/// record and counted for quests, and the game is saved.
	/// </summary>
	public void Collect()
	{
		if (_finishedJobs.Count == 0)
		{
			return;
		}

		// The sound follows the status FinishBreeding set; any other status plays nothing.
		if (buildStatus == BuildStatus.BuildStatus_BreedingDone)
		{
			AudioManager.GetInstance().PlaySound("20_bestInShow");
		}
		else if(buildStatus == BuildStatus.BuildStatus_BreedingFailed)
		{
			AudioManager.GetInstance().PlaySound("25_sheepSad_01");
		}

		//reset boosters state
		for (int i = 0; i < _boosters.Count; ++i)
		{
			_boosters[i] = 0;
		}

		Dictionary<string, object> job = (Dictionary<string, object>)_finishedJobs[0];

		if (job == null)
		{
			return;
		}

		ulong client1UID = syUtils.GetAsLong(job["client1"]);
		ulong client2UID = syUtils.GetAsLong(job["client2"]);
      
		GameObject ownerGO = Game.Instance.GetSheepWithUID(client1UID);
		GameObject client2GO = Game.Instance.GetSheepWithUID(client2UID);
      
		Sheep owner = null;
		Sheep client2 = null;
      
		if (null != ownerGO)
		{
			owner = ownerGO.GetComponent<Sheep>();
		}
      
		if (null != client2GO)
		{
			client2 = client2GO.GetComponent<Sheep>();
		}
      
		Sheep female = null;
		Sheep male = null;
      
		// Roles come from gender. The second sheep takes the role the first left free, so a pair
		// of one gender is released too.
		if (null != owner)
		{
			if (owner.gender == SheepGender.Gender_Female)
			{
				female = owner;
			}
			else
			{
				male = owner;
			}
		}

		// For example, with two males the owner takes the male role, so client2 fills the free
		// female role and both sheep are still released.
		if (null != client2)
		{
			if (null != male || (null == female && client2.gender == SheepGender.Gender_Female))
			{
				female = client2;
			}
			else
			{
				male = client2;
			}
		}

		Dictionary<string, object> babyDict = null;

		if (job.ContainsKey("baby"))
		{
			babyDict = (Dictionary<string, object>)job["baby"];
		}

		// release sheeps
		if (null != male)
		{
			Vector3 basePos = gameObject.GetComponent<BoxCollider2D>().bounds.min;

			//don't hide in the middle of the building
			Vector3 pos = male.transform.position;
			pos.x = basePos.x;
			pos.y = basePos.y;
			male.transform.position = pos;
        
			male.ExitBuilding();
        
			Grass.Instance.Pathing.InsertSheep(male.gameObject, male.transform.position);
			
		}
               
		if (null != female)
		{
			Vector3 basePos = gameObject.GetComponent<BoxCollider2D>().bounds.min;

			Vector3 pos = basePos;
			// Integer Random.Range returns -30 to 29, so the female lands within about 30 units
			// left or right of the collider's right edge and above or below its bottom.
			pos.x = gameObject.GetComponent<BoxCollider2D>().bounds.max.x + Random.Range(-30, 30);
			pos.y = pos.y + Random.Range(-30, 30);

			//don't hide in the middle of the building
			Vector3 pos1 = female.transform.position;
			pos1.x = pos.x;
			pos1.y = pos.y;
			female.transform.position = pos1;
        
			female.ExitBuilding();

			Grass.Instance.Pathing.InsertSheep(female.gameObject, female.transform.position);
			
		}

		// create baby
		if (null != babyDict)
		{
			// Only "typeid" and "gender" are read from the record encoded in StartCurrentJob to
			// create the new lamb.
			int typeID = syUtils.GetAsInt(babyDict["typeid"]);
			int gender = syUtils.GetAsInt(babyDict["gender"]);
			GameObject baby = Game.Instance.NewSheep(typeID, (SheepGender)gender, true);

			Vector3 basePos = gameObject.GetComponent<BoxCollider2D>().bounds.min;

			Vector3 pos1 = basePos;
			pos1.x = gameObject.GetComponent<BoxCollider2D>().bounds.max.x + Random.Range(-30, 30);
			pos1.y = pos1.y + Random.Range(-30, 30);

			baby.transform.position = pos1;

			Grass.Instance.Pathing.InsertSheep(baby, baby.transform.position);

			Game.Instance.AddSheep(baby);
			
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_HurryBreeding, 0, 1);

			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_BabyLamb, 1, 1);
			
			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_SheepCount, 1, 1);

			//Emoticon hearts and HUD message, successful mating brings love
			if (null != male)
			{
				male.ShowEmoticon(SheepEmo.SheepEmo_Love);
			}

			if (null != female)
			{
				female.ShowEmoticon(SheepEmo.SheepEmo_Love);
			}

			HUD.Instance.DisplayMessage("The mating was successful!");
		}
		else
		{
			if (null != male)
			{
				male.ShowEmoticon(SheepEmo.SheepEmo_Heartbreak);
			}

			if (null != female)
			{
				female.ShowEmoticon(SheepEmo.SheepEmo_Heartbreak);
			}

			HUD.Instance.DisplayMessage("Unfortunately this pair is not in the mood for mating, you should try again!");
		}

		// Status returns to None whatever the result, before the list is cleared and the game
		// saved.
		buildStatus = BuildStatus.BuildStatus_None;

		ShowStatusIcon(buildStatus);

		_finishedJobs.Clear();

		GameManager.Instance.SaveGame();
	}
	
	public override bool CanUpgrade()
	{

		// Cant upgrade while there are sheep in progress, or one waiting for its partner
		return _jobsInProgress.Count == 0 && _currentJob == null;
	}
	
	/// <summary>
	/// Polls every frame. A job is due once the machine time reaches startTime + duration; for
	/// example, a start of 1000 with duration 5400 is done from 6400. The i-- after RemoveAt keeps
	/// the next job from being skipped.
	/// </summary>
	public override void Update()
	{

		base.Update();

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
				FinishBreeding(job);

				_finishedJobs.Add(job);
				_jobsInProgress.RemoveAt(i);
				i--;
			}
		}
	}
	
	//Start job and add boosters
	public void StartCurrentJob()
	{
		// Runs only when both client UIDs are present and nonzero; otherwise nothing changes. The
		// outcome is settled here: a lamb comes from Sheep.Mate with the boosters, or is a random
		// type-1 lamb during the nursery tutorial step. The lamb is encoded into the job under
		// "baby" and its object destroyed. With no lamb, the job has no "baby" key and
		// FinishBreeding later marks it failed.
		if (_currentJob == null)
		{
			return;
		}

		if (!_currentJob.ContainsKey("client1") || !_currentJob.ContainsKey("client2"))
		{
			return;
		}

		ulong client1Sheep = syUtils.GetAsLong(_currentJob["client1"]);
		ulong client2Sheep = syUtils.GetAsLong(_currentJob["client2"]);

		if (client1Sheep == 0 || client2Sheep == 0)
		{
			return;
		}

		//start job
		ulong duration = 3 * 60 * 60;

		//Boosters
		if (HasTimeBooster)
		{
			//make it half
			duration /= 2;
		}
        
		// The duration is 3*60*60 = 10800, or 5400 when any slot holds the time booster's ID.
		// Together with startTime, it sets when Update finishes the job.
		_currentJob["startTime"] = Game.Instance.GetAbsoluteMachineTime();
		_currentJob["duration"] = duration;

		//Display job status
		buildStatus = BuildStatus.BuildStatus_Breeding;
		ShowStatusIcon(buildStatus);

		GameObject sheep = null;

		GameObject sheep1 = Game.Instance.GetSheepWithUID(client1Sheep);
		GameObject sheep2 = Game.Instance.GetSheepWithUID(client2Sheep);

		//Complete sheep
		if (null != sheep1 && null != sheep2)
		{
			if (QuestManager.Instance.IsTutorialMode() &&
			    QuestManager.Instance.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_UseBuilding &&
			    QuestManager.Instance.GetTutorialBuildItemID() == (int)BuildingType.BuildingType_Nursery)
			{
				SheepGender gender = Random.Range(0, 2) > 0 ? SheepGender.Gender_Male : SheepGender.Gender_Female;

				sheep = Game.Instance.NewSheep(1, gender, true);
			}
			else
			{
				sheep = Sheep.Mate(sheep1.GetComponent<Sheep>(), sheep2.GetComponent<Sheep>(), _boosters);
			}
		}
        
		if (sheep != null)
		{
			Sheep babyLamb = sheep.GetComponent<Sheep>();
			babyLamb.InitBirthDate();
			_currentJob["baby"] = babyLamb.Encode();

			//Cleanup
			Object.Destroy(sheep);

			string msg = "Congratulations! You have successfully bred a baby lamb!";

			// A notification is scheduled only when a lamb was made, so a failed pairing gets
			// none.
			GameManager.ScheduleNotification(msg, duration, Game.Instance.GetAbsoluteMachineTime(), "03_ui_levelUp.wav");
		}

		//Add to progress list
		_jobsInProgress.Clear();
		// Clear leaves this job as the only one in progress; nulling _currentJob lets the next
		// sheep start a new pair.
		_jobsInProgress.Add(_currentJob);
		_currentJob = null;

		// Quests
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_UseBuilding, typeID, 1);

		AudioManager.GetInstance().PlaySound("10_matingSuccess");
	}

	/// <summary>
	/// Called by Update as a job falls due. It zeroes the boosters, sets BreedingDone or
	/// BreedingFailed depending on whether StartCurrentJob stored a lamb, and cancels a
	/// notification by the job's startTime. That status is what AddSheep checks to collect
	/// automatically and what Collect uses to pick its sound.
	/// </summary>
	void FinishBreeding(Dictionary<string, object> job)
	{
		//reset the boosters
		for (int i = 0; i < _boosters.Count; ++i)
		{
			_boosters[i] = 0;
		}

		if (job.ContainsKey("baby"))
		{
			buildStatus = BuildStatus.BuildStatus_BreedingDone;
			AudioManager.GetInstance().PlaySound("10_matingSuccess");
		}
		else
		{
			buildStatus = BuildStatus.BuildStatus_BreedingFailed;
			AudioManager.GetInstance().PlaySound("09_matingUnsuccessful");
		}

		ulong startTime = syUtils.GetAsLong(job["startTime"]);
		GameManager.Instance.CancelNotification(startTime);

		ShowStatusIcon(buildStatus);
	}

	/// <summary>
	/// Each property below reports whether any slot holds one fixed item ID; SetBoosterSlot keeps
	/// the female and male IDs from being slotted together.
	/// </summary>
	public bool HasTimeBooster
	{
		get { return (_boosters.Contains(113)); }
	}

	public bool HasFemaleBooster
	{
		get { return (_boosters.Contains(109)); }
	}

	public bool HasMaleBooster
	{
		get { return (_boosters.Contains(110)); }
	}

	public bool HasSuccessBooster
	{
		get { return (_boosters.Contains(111)); }
	}

	public bool HasRareBooster
	{
		get { return (_boosters.Contains(112)); }
	}

	/// <summary>
	/// Matches the UID against the pending pair first, then against client1 and client2 of each
	/// running and finished job.
	/// </summary>
	public bool IsSheepInBuilding(ulong sheepID)
	{
		if (_currentJob != null)
		{
			if (_currentJob.ContainsKey("client1") && sheepID == syUtils.GetAsLong(_currentJob["client1"]))
				return true;

			if (_currentJob.ContainsKey("client2") && sheepID == syUtils.GetAsLong(_currentJob["client2"]))
				return true;

			if (_currentJob.ContainsKey("baby") &&  sheepID == syUtils.GetAsLong(_currentJob["baby"]))
				return true;
		}

		// The pair stays inside while the job runs and until its lamb is collected.
		foreach (List<object> jobs in new[] { _jobsInProgress, _finishedJobs })
			foreach (Dictionary<string, object> job in jobs)
				if (sheepID == syUtils.GetAsLong(job["client1"]) || sheepID == syUtils.GetAsLong(job["client2"]))
					return true;

		return false;
	}
}
