/*
 * Runs a bathing building for sheep. AddSheep checks a dirty sheep, records a job dictionary with
 * its uid, start time and duration, and moves the sheep inside. Update moves jobs whose time is up
 * into _finishedJobs each frame, and Collect then puts those sheep back outside with dirtiness set
 * to 0 and reports the count to the quest manager. Capacity counts both job lists. Encode and
 * Init(dict) save and restore the lists, and bulldozing or upgrading sends the housed sheep back
 * out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BathBuilding : Building
{
    
    /// <summary>
    /// Each element is a Dictionary&lt;string, object&gt; holding client, startTime and duration,
    /// as built in AddSheep.
    /// </summary>
    private List<object> _jobsInProgress;
    /// <summary>
    /// Jobs that are done but not yet collected. Update collects them in the same frame.
    /// </summary>
    private List<object> _finishedJobs;

    public BathBuilding()
    {

    }

    // Use this for initialization

    public override void Init(int unitTypeID, GameEntity.BuildStatus status, BuildRotation rotation, int level)
    {
        base.Init(unitTypeID, status, rotation, level);

        // A new building starts with empty lists. When loading, Init(dict) sets them from saved
        // data if the keys are present.
        _jobsInProgress = new List<object>();
        _finishedJobs = new List<object>();

    }

    // Standard parts for an overridden init function
    public override void Init(Dictionary<string, object> dict)
    {
        base.Init(dict);

        object val;
        if (dict.TryGetValue("jobs_progress", out val))
        {
            // The cast requires the saved value to be a List<object> of job dictionaries. Running
            // jobs bring back the bathing icon on load.
            _jobsInProgress = (List<object>) val;
            if (_jobsInProgress.Count > 0)
            {
                ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_Bathing);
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
        // These keys match the ones Init(dict) reads. The live lists are stored by reference.
        dict.Add("jobs_progress", _jobsInProgress);
        dict.Add("jobs_finished", _finishedJobs);
        
        return dict;
    }
    private void ReleaseSheep(GameObject client)
    {
        // The sheep is moved to the lower-left corner of the building's collider bounds, keeping
        // its z. After ExitBuilding it is inserted into the grass pathing at that point.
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
        // Sheep in both lists go back outside, and sheep whose uid cannot be resolved are skipped.
        // The lists are not cleared here.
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
        // Finished sheep are released before base.StartUpgrade. CanUpgrade only allows this when
        // no bath is running.
        Collect();
        base.StartUpgrade();
    }
    public override bool HasCapacity() 
    {
        Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(typeID);
        List<object> defLvs = (List<object>)def["levels"];
        // levels is indexed from 0 while level starts at 1. Finished jobs still occupy slots, so
        // with capacity 2 and one running and one finished job, the result is false.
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
        // This check does not look at dying or upgrading and shows no message.
        if (HasCapacity() && sheep.dirtiness > 0) {
            ret = true;
        }
        return ret;
    }
    public bool AddSheep(Sheep sheep)
    {
        // Each check that fails sends the sheep back outside and returns false, so the caller
        // never has to place it.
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
        if (sheep.dirtiness <= 0) {
            HUD.Instance.DisplayMessage("This sheep doesn't need a bath.");
            ReleaseSheep(sheep.gameObject);
            return false;
        }
        Dictionary<string, System.Object> job = new Dictionary<string, System.Object>();

        Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(typeID);
        List<object> defLvs = (List<object>)def["levels"];
        Dictionary<string, object> levelDef = (Dictionary<string, object>)defLvs[level - 1];
        // harvest becomes the job's duration. Update adds it to the start time, so it is in
        // GetAbsoluteMachineTime units.
        ulong duration = syUtils.GetAsLong(levelDef["harvest"]);
        
        
        job.Add("client", sheep.uid);
        job.Add("startTime", Game.Instance.GetAbsoluteMachineTime());
        job.Add("duration", duration);
        
        sheep.EnterBuilding();
        _jobsInProgress.Add(job);
        ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_Bathing);
		AudioManager.GetInstance ().PlaySound ("08_bubbleBath_01");
        // The new job is saved at once.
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
                // Null entries are skipped and not counted. A job whose sheep is gone still counts
                // toward n before the list is cleared.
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
                    s.dirtiness = 0;
                    s.ShowEmoticon(SheepEmo.SheepEmo_Happy);
                    AudioManager.GetInstance ().PlaySound ("24_sheepAdult_01");
                }
                ++n;
            }
            _finishedJobs.Clear();
        }
        // buildStatus stays Bathing while any job is still running. The quest manager is notified
        // even when n is 0.
        if (_jobsInProgress.Count > 0)
        {
            ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_Bathing);
            buildStatus = GameEntity.BuildStatus.BuildStatus_Bathing;
        } else {
            ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_None);
            buildStatus = GameEntity.BuildStatus.BuildStatus_None;
        }
        QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_UseBuilding, typeID, n);
    }

    public override bool CanUpgrade()
    {
        // Finished jobs do not block an upgrade, because StartUpgrade collects them.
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
        // RemoveAt shifts the next job into slot i, so --i makes the loop check that slot again.
        // Example: start 200 and duration 50 finish once now is at least 250.
        for (int i = 0; i < _jobsInProgress.Count; i++)
        {
            Dictionary<string, System.Object> job = (Dictionary<string, System.Object>) _jobsInProgress[i];
            ulong startTime = syUtils.GetAsLong(job["startTime"]);
            ulong duration = syUtils.GetAsLong(job["duration"]);
            if (now >= startTime + duration)
            {
                _finishedJobs.Add(job);
                _jobsInProgress.RemoveAt(i);
                
                // Collect runs below in this same call, because _finishedJobs is now non-empty,
                // and it sets buildStatus again to Bathing or None.
                buildStatus = GameEntity.BuildStatus.BuildStatus_BathDone;
                ShowStatusIcon(GameEntity.BuildStatus.BuildStatus_None);
                --i;
            }
        }
        if (_finishedJobs.Count > 0)
        {
            Collect();
        }
    }
    public bool IsSheepInBuilding(ulong sheepID)
    {
        // A sheep counts as inside until Collect releases it, so both lists are searched.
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
