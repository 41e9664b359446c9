/*
 * Runs a resting building for sheep. AddSheep checks a sheep, records a job dictionary holding its
 * uid, start time and duration, and moves the sheep inside. Each frame, Update moves jobs whose
 * time is up from _jobsInProgress to _finishedJobs, and Collect then puts those sheep back outside
 * with tireness set to 0 and reports the count to the quest manager. HasCapacity counts both
 * lists. Encode and Init(dict) save and restore them under the same keys, and OnBulldoze and
 * StartUpgrade send the sheep back out through ReleaseSheep or Collect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BarnBuilding : Building
{
    
    /// <summary>
    /// Each element is a Dictionary&lt;string, object&gt; job with client, startTime and duration
    /// keys, as built in AddSheep. The getters and Encode hand this list out by reference.
    /// </summary>
    private List<object> _jobsInProgress;
    /// <summary>
    /// Jobs whose time is up but whose sheep has not been released yet. Update calls Collect in the
    /// same frame, so this list is normally empty between frames.
    /// </summary>
    private List<object> _finishedJobs;
    
    public BarnBuilding()
    {

    }
    
    // Use this for initialization
    void Start()
    {
        // The lists are created only when Init(dict) has not already set them, so loaded jobs are
        // not replaced by empty lists.
        if (_jobsInProgress == null)
        {
            _jobsInProgress = new List<object>();
        }
        
        if (_finishedJobs == null)
        {
            _finishedJobs = new List<object>();
        }
    }

    public override void Init(int unitTypeID, GameEntity.BuildStatus status, BuildRotation rotation, int level)
    {
        base.Init(unitTypeID, status, rotation, level);

    }

    public override void Init(Dictionary<string, object> dict)
    {
        base.Init(dict);

        object val;
        if (dict.TryGetValue("jobs_progress", out val))
        {
            // Saved data must hold a List<object> of job dictionaries here, or the cast throws. A
            // loaded building with running jobs shows the sleeping icon straight away.
            _jobsInProgress = (List<object>) val;
            if (_jobsInProgress.Count > 0)
            {
                ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_Sleeping);
            }
        }
        if (dict.TryGetValue("jobs_finished", out val))
        {
            _finishedJobs = (List<object>) val;
        }
    }

    public override Dictionary<string, object> Encode()
    {
        Dictionary<string, object> dict = base.Encode();
        // These keys match the ones Init(dict) reads back. The live lists are stored, not copies.
        dict.Add("jobs_progress", _jobsInProgress);
        dict.Add("jobs_finished", _finishedJobs);
        
        return dict;
    }
    private void ReleaseSheep(GameObject client)
    {
        // The sheep is placed at the lower-left corner of the building's collider bounds and keeps
        // its own z. It then leaves the building and is inserted back into the grass pathing at
        // that point.
        Vector3 pos = gameObject.GetComponent<BoxCollider2D>().bounds.min;
        Vector3 sheepPos = client.transform.position;
        sheepPos.x = pos.x;
        sheepPos.y = pos.y;
        client.GetComponent<Sheep>().ExitBuilding();
        client.transform.position = sheepPos;
        Grass.Instance.pathing.InsertSheep(client, sheepPos);
    }
    public override void OnBulldoze()
    {
        // Sheep whose uid no longer resolves to an object are skipped. The job lists themselves
        // are left untouched.
        foreach (Dictionary<string, object> job in _finishedJobs)
        {
            ulong clientUID = syUtils.GetAsLong(job["client"]);
            GameObject client = Game.Instance.GetSheepWithUID(clientUID);
            if (client != null) {
                ReleaseSheep(client);
            }
        }
        foreach (Dictionary<string, object> job in _jobsInProgress)
        {
            ulong clientUID = syUtils.GetAsLong(job["client"]);
            GameObject client = Game.Instance.GetSheepWithUID(clientUID);
            if (client != null) {
                ReleaseSheep(client);
            }
        }
    }
    public override void StartUpgrade()
    {
        // Collect runs first so finished sheep leave before the upgrade begins. CanUpgrade already
        // requires that no job is running.
        Collect();
        base.StartUpgrade();
    }
    public override bool HasCapacity() 
    {
        Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(typeID);
        List<object> defLvs = (List<object>)def["levels"];
        // level is 1-based, so level 2 reads levels[1]. Finished but uncollected jobs still take a
        // slot: with capacity 3, two running jobs and one finished job give 3 < 3, which is false.
        Dictionary<string, object> levelDef = (Dictionary<string, object>)defLvs[level - 1];
        int capacity = syUtils.GetAsInt(levelDef["capacity"]);
        if (_jobsInProgress.Count + _finishedJobs.Count < capacity)
        {
            return true;
        }
        return false;
    }
    public bool CanAddSheep(Sheep sheep) 
    {
        bool ret = false;
        // This check skips the dying and upgrading tests that AddSheep makes, and it shows no
        // message.
        if (HasCapacity() && sheep.tireness > 0) {
            ret = true;
        }
        return ret;
    }
    public bool AddSheep(Sheep sheep)
    {
        // Every rejection sends the sheep back outside through ReleaseSheep, so a refused sheep is
        // not left inside the building.
        if (sheep.isDying)  {
            HUD.Instance.DisplayMessage("You can't do anything with a dying sheep");
            ReleaseSheep(sheep.gameObject);
            return false;
        }
        if (isUpgrading)  {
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
        if (sheep.tireness <= 0) {
            HUD.Instance.DisplayMessage("This sheep doesn't need any more rest.");
            ReleaseSheep(sheep.gameObject);
            return false;
        }
        Dictionary<string, System.Object> job = new Dictionary<string, System.Object>();

        Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(typeID);
        List<object> defLvs = (List<object>)def["levels"];
        Dictionary<string, object> levelDef = (Dictionary<string, object>)defLvs[level - 1];
        // The level's harvest value becomes the job's duration. Update adds it to the start time
        // from GetAbsoluteMachineTime, so it is in the same units.
        ulong duration = syUtils.GetAsLong(levelDef["harvest"]);
        
        
        job.Add("client", sheep.uid);
        job.Add("startTime", Game.Instance.GetAbsoluteMachineTime());
        job.Add("duration", duration);
        
        sheep.EnterBuilding();
        _jobsInProgress.Add(job);
        ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_Sleeping);
		AudioManager.GetInstance ().PlaySound ("29_sheepAdult_snore");
        // The game is saved at once so the new job is kept across a restart.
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
    public void Collect()
    {
        int n = 0;
        if (_finishedJobs.Count > 0)
        {
            for (int i = 0; i < _finishedJobs.Count; i++)
            {
                // Null entries are skipped and not counted. A job whose sheep cannot be found is
                // still counted in n and is dropped by the Clear below.
                Dictionary<string, System.Object> job = (Dictionary<string, System.Object>) _finishedJobs[i];
                if (job == null)
                {
                    continue;
                }
                
                ulong clientUID = syUtils.GetAsLong(job["client"]);
                GameObject client = Game.Instance.GetSheepWithUID(clientUID);
                if (client != null) {
                    Sheep s = client.GetComponent<Sheep>();
                    ReleaseSheep(client);
                    s.tireness = 0;
                    s.ShowEmoticon(SheepEmo.SheepEmo_Happy);
                    AudioManager.GetInstance ().PlaySound ("24_sheepAdult_01");
                }
                ++n;
            }
            _finishedJobs.Clear();
        }
        // The icon and buildStatus show whether any sheep is still resting. The quest manager is
        // notified even when n is 0.
        if (_jobsInProgress.Count > 0)
        {
            ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_Sleeping);
            buildStatus = GameEntity.BuildStatus.BuildStatus_Sleeping;
        } else {
            ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_None);
            buildStatus = GameEntity.BuildStatus.BuildStatus_None;
        }
        QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_UseBuilding, typeID, n);
    }

    public override bool CanUpgrade()
    {
        // Finished jobs do not block an upgrade, because StartUpgrade collects them first.
        return _jobsInProgress.Count == 0;
    }
    // Update is called once per frame
    public override void Update()
    {
        if (Game.Instance == null) {
            return;
        }
        base.Update();
        ulong now = Game.Instance.GetAbsoluteMachineTime();
        // RemoveAt shifts later jobs down, so --i makes the loop check the same index again.
        // Example: a job with start 100 and duration 30 finishes once now reaches 130. With jobs A
        // and B where A is done, A is removed and B is checked next at index 0.
        for (int i = 0; i < _jobsInProgress.Count; i++)
        {
            Dictionary<string, System.Object> job = (Dictionary<string, System.Object>) _jobsInProgress[i];
            ulong startTime = syUtils.GetAsLong(job["startTime"]);
            ulong duration = syUtils.GetAsLong(job["duration"]);
            if (now >= startTime + duration)
            {
                _finishedJobs.Add(job);
                _jobsInProgress.RemoveAt(i);
                
                buildStatus = GameEntity.BuildStatus.BuildStatus_None;
                ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_None);
                --i;
            }
        }
        // Finished sheep are released in the same frame in which their jobs end.
        if (_finishedJobs.Count > 0)
        {
            Collect();
        }
    }
    public bool IsSheepInBuilding(ulong sheepID)
    {
        // Both lists are searched, because a sheep counts as inside until Collect releases it.
        foreach (Dictionary<string, object> job in _jobsInProgress)
        {
            if (syUtils.GetAsLong(job["client"]) == sheepID)
            {
                return true;
            }
        }
        foreach (Dictionary<string, object> job in _finishedJobs)
        {
            if (syUtils.GetAsLong(job["client"]) == sheepID)
            {
                return true;
            }
        }
        return false;
    }

};
