/*
 * Holds the town's plot map and the last-used clocks for its usable buildings, shared through a
 * static map and a singleton set in Awake. Awake seeds a fresh six-plot town, and parseTownInfo
 * can then replace it with saved data; encodeTownInfo writes the same keys back. UpgradeBuilding
 * marks a plot as building with a start time and duration. Update then calls Tick about every 0.2
 * seconds, which raises the level once that time has passed. The Use methods stamp a building's
 * last-used time and save the game.
 */
using System.Collections.Generic;
using UnityEngine;

public class TownBuildingInfo
{
    public int _typeID = 0;
    public int _level = 0;
    

    public TownBuildingInfo(int typeID, int lvl)
    {
        _typeID = typeID;
        _level = lvl;
    }
}

public class TownInfo : MonoBehaviour
{
    private static TownInfo instance;
    /// <summary>
    /// Keyed by plot ID as a string, "1" to "6". Each value holds typeid, level and build_status,
    /// plus build_start and build_duration once an upgrade starts.
    /// </summary>
    public static Dictionary<string, object> s_TownMap;
    public static TownInfo Instance { get { return instance; } }

    /// <summary>
    /// This is static and starts at the threshold, so the first Update ticks at once.
    /// </summary>
    static float time_since_last_tick_seconds_ = 0.2f;

    private bool isInitialized = false;

    // Last wait item use times (millis)
    public ulong churchLastUsedTime = 0;
    public ulong fairLastUsedTime = 0;
    public ulong postOfficeLastUsedTime = 0;
    public ulong craftLastUsedTime = 0;
    // Wait times for the menu items (sec)
    public ulong churchWaitTime = 3 * 60 * 60; // 3 hours
    public ulong fairWaitTime = 3 * 60 * 60; // 3 hours
    public ulong craftWaitTime = 2 * 60 * 60; // 2 hours
    public ulong postOfficeWaitTime = 6 * 60 * 60; // 6 hours

    public void Awake() {
        instance = this;
        InitWithNewTown();
    }

    /// <summary>
    /// Returns false and changes nothing for null or empty data. Newer saves keep the map under
    /// townmap, while older ones are the map itself. Each wait and last-used value is overwritten
    /// only when its key is present; a missing key keeps the current value.
    /// </summary>
    public bool parseTownInfo(Dictionary<string, object> townData)
    {
        // Just return false, on error.
        if ((townData == null) || (townData.Count == 0))
        {
            return false;
        }

        if (townData.ContainsKey ("townmap"))
        {
            s_TownMap = (Dictionary<string,object>)townData ["townmap"];
        }
        else
        {
            // Old Town map, which has been phased out, but data endures on old accounts.
            s_TownMap = townData;
        }

        if (townData.ContainsKey ("churchwaittime"))
        {
            churchWaitTime = syUtils.GetAsLong (townData ["churchwaittime"]);
        }
        if (townData.ContainsKey ("churchlastusedtime"))
        {
            churchLastUsedTime = syUtils.GetAsLong (townData ["churchlastusedtime"]);
        }

        if (townData.ContainsKey ("fairwaittime"))
        {
            fairWaitTime = syUtils.GetAsLong (townData ["fairwaittime"]);
        }
        if (townData.ContainsKey ("fairlastusedtime"))
        {
            fairLastUsedTime = syUtils.GetAsLong (townData ["fairlastusedtime"]);
        }

        if (townData.ContainsKey ("postwaittime"))
        {
            postOfficeWaitTime = syUtils.GetAsLong (townData ["postwaittime"]);
        }
        if (townData.ContainsKey ("postlastusedtime"))
        {
            postOfficeLastUsedTime = syUtils.GetAsLong (townData ["postlastusedtime"]);
        }

        if (townData.ContainsKey ("craftwaittime"))
        {
            craftWaitTime = syUtils.GetAsLong (townData ["craftwaittime"]);
        }
        if (townData.ContainsKey ("craftlastusedtime"))
        {
            craftLastUsedTime = syUtils.GetAsLong (townData ["craftlastusedtime"]);
        }

        // Any last-used time later than the current machine time is pulled back to now, so no
        // stored use lies in the future.
        ulong curTime = Game.Instance.GetAbsoluteMachineTime ();

        if (churchLastUsedTime > curTime)
        {
            churchLastUsedTime = curTime;
        }
        if (postOfficeLastUsedTime > curTime)
        {
            postOfficeLastUsedTime = curTime;
        }
        if (fairLastUsedTime > curTime)
        {
            fairLastUsedTime = curTime;
        }
        if (craftLastUsedTime > curTime)
        {
            craftLastUsedTime = curTime;
        }

        isInitialized = true;
        return true;
    }

    /// <summary>
    /// Writes the same keys that parseTownInfo reads, so its output parses back. The map goes in as
    /// the same dictionary object.
    /// </summary>
    public Dictionary<string, object> encodeTownInfo()
    {
        Dictionary<string, object> data = new Dictionary<string, object>() {
            {"townmap", s_TownMap},
            {"churchwaittime", churchWaitTime},
            {"churchlastusedtime", churchLastUsedTime},
            {"fairwaittime", fairWaitTime},
            {"fairlastusedtime", fairLastUsedTime},
            {"postwaittime", postOfficeWaitTime},
            {"postlastusedtime", postOfficeLastUsedTime},
            {"craftwaittime", craftWaitTime},
            {"craftlastusedtime", craftLastUsedTime}
        };
        return data;
    }

    /// <summary>
    /// Plots 1 to 6 get fixed building types. The post office, church and supply store start at
    /// level 1, and the rest at level 0. Tick relies on all six keys existing.
    /// </summary>
    public void InitWithNewTown()
    {
        s_TownMap = new Dictionary<string, object>();
        Dictionary<string, object> postOfficeInfo = new Dictionary<string, object>();
        postOfficeInfo.Add("typeid", (int)TownMenu.TownBuildingType.TownBuildingType_PostOffice);
        postOfficeInfo.Add("level", 1);
        postOfficeInfo.Add("build_status", 0);
        s_TownMap.Add("1", postOfficeInfo);

		Dictionary<string, object> crafthouseInfo = new Dictionary<string, object>();
		crafthouseInfo.Add("typeid", (int)TownMenu.TownBuildingType.TownBuildingType_CraftHouse);
		crafthouseInfo.Add("level", 0);
		crafthouseInfo.Add("build_status", 0);
		s_TownMap.Add("2", crafthouseInfo);

		Dictionary<string, object> fairgroundInfo = new Dictionary<string, object>();
		fairgroundInfo.Add("typeid", (int)TownMenu.TownBuildingType.TownBuildingType_FairGround);
		fairgroundInfo.Add("level", 0);
		fairgroundInfo.Add("build_status", 0);
		s_TownMap.Add("3", fairgroundInfo);

		Dictionary<string, object> churchInfo = new Dictionary<string, object>();
		churchInfo.Add("typeid", (int)TownMenu.TownBuildingType.TownBuildingType_Church);
		churchInfo.Add("level", 1);
		churchInfo.Add("build_status", 0);
		s_TownMap.Add("4", churchInfo);

        // Grand Hall.
		Dictionary<string, object> grandHallInfo = new Dictionary<string, object>();
		grandHallInfo.Add("typeid", (int)TownMenu.TownBuildingType.TownBuildingType_GrandHall);
		grandHallInfo.Add("level", 0);
		grandHallInfo.Add("build_status", 0);
		s_TownMap.Add("5", grandHallInfo);

        // Supply Store
		Dictionary<string, object> supplyStoreInfo = new Dictionary<string, object>();
		supplyStoreInfo.Add("typeid", (int)TownMenu.TownBuildingType.TownBuildingType_SupplyStore);
		supplyStoreInfo.Add("level", 1);
		supplyStoreInfo.Add("build_status", 0);
		s_TownMap.Add("6", supplyStoreInfo);

        isInitialized = true;
    }


    /// <summary>
    /// Returns the stored dictionary itself, so edits to it change the map directly. Returns null
    /// for an unknown plot.
    /// </summary>
    public Dictionary<string, object> GetBuildingInfoForPlotID(int plotID)
    {
        string key = plotID.ToString();
        if (s_TownMap.ContainsKey(key) == true)
        {
            return (Dictionary<string, object>)s_TownMap[key];
        }
        return null;
    }


    /// <summary>
    /// Replaces the plot's entry or adds a new one, so an existing key never makes Add throw.
    /// </summary>
    public void SetBuildingInfoForPlotID(int plotID, Dictionary<string , object> dict) {
        if (s_TownMap.ContainsKey(plotID.ToString()))
        {
            s_TownMap[plotID.ToString()] = dict;
        }
        else
        {
            s_TownMap.Add(plotID.ToString(), dict);
        }
    }

    /// <summary>
    /// Does nothing for an unknown plot or one already at level_count. Otherwise it records the
    /// start time and duration, schedules a notification for the end and saves. The level itself is
    /// raised later by Tick.
    /// </summary>
    public void UpgradeBuilding(int plotID)
    {
        Dictionary<string, object> buildInfo = this.GetBuildingInfoForPlotID(plotID);
        if (buildInfo == null)
        {
            return;
        }

        Dictionary<string, object> buildingDef = GameManager.Instance.GetBuildingDefinition(syUtils.GetAsInt(buildInfo["typeid"]));

        int curlevel = syUtils.GetAsInt(buildInfo["level"]);
        if (syUtils.GetAsInt(buildingDef["level_count"]) <= curlevel)
        {
            return;
        }

        List<object> levels = (List <object>)buildingDef["levels"];
        // The build time comes from the next level's entry, as for farm buildings.
        Dictionary <string,object> leveldef = (Dictionary<string, object>)levels[curlevel];

        ulong buildTime = syUtils.GetAsLong (leveldef ["buildTime"]);

        ulong startTime = Game.Instance.GetAbsoluteMachineTime() ;

        GameEntity.BuildStatus newStatus = GameEntity.BuildStatus.BuildStatus_Building;
        buildInfo["build_status"] = (int)newStatus;
        buildInfo["build_start"] = startTime;
        buildInfo["build_duration"] = buildTime;

        this.SetBuildingInfoForPlotID(plotID, buildInfo);

        string message = buildingDef["name"].ToString() + " has been upgraded.";
        GameManager.ScheduleNotification(message, buildTime, startTime, "03_ui_levelUp.wav");

        GameManager.Instance.SaveGame();
    }

    private void Update()
    {
        time_since_last_tick_seconds_ += Time.deltaTime;
        if (time_since_last_tick_seconds_ >= 0.2f)
        {
            time_since_last_tick_seconds_ = 0f;
            Tick();
        }
    }

    /// <summary>
    /// Expects keys "1" to "6", as InitWithNewTown creates; the dictionary indexer throws for a
    /// missing one. Example: build_start 1000 and build_duration 500 finish on the first tick with
    /// a machine time of 1501 or later, raising level 2 to 3 and marking the plot complete.
    /// </summary>
    public void Tick()
    {
        if ((isInitialized == false) || (s_TownMap == null))
        {
            return;
        }

        // Iterate through the town buildings
        for (int i = 1; i <= 6; i++)
        {
            string key = i.ToString();
            Dictionary<string, object> buildInfo = (Dictionary<string,object>)s_TownMap[key];
            if (buildInfo.ContainsKey("build_status"))
            {
                GameEntity.BuildStatus status = (GameEntity.BuildStatus)syUtils.GetAsInt(buildInfo["build_status"]);
                if (status == GameEntity.BuildStatus.BuildStatus_Building)
                {
                    ulong buildStart = syUtils.GetAsLong(buildInfo["build_start"]);
                    ulong buildDuration = syUtils.GetAsLong(buildInfo["build_duration"]);
                    ulong curTime = Game.Instance.GetAbsoluteMachineTime();
                    // Check if it is time to finish the upgrade
                    if (curTime > buildStart + buildDuration)
                    {
                        // Increment the level by 1
                        buildInfo["level"] = syUtils.GetAsInt(buildInfo["level"]) + 1;
                        // Mark it as done building
                        buildInfo["build_status"] = (int)GameEntity.BuildStatus.BuildStatus_Complete;
                        s_TownMap[key] = buildInfo;
                    }
                }
            }
        }
    }

    // Use Post Office
    public void UsePostOffice()
    {
        // Only the post office reports its use to the quest system. The other Use methods just
        // stamp the time and save.
        postOfficeLastUsedTime = Game.Instance.GetAbsoluteMachineTime();
        QuestManager.Instance.Notify (QuestManager.QuestRequireType.QuestRequirement_UseBuilding, (int)TownMenu.TownBuildingType.TownBuildingType_PostOffice, 1);
        GameManager.Instance.SaveGame();
    }

	// Use Church
	public void UseChurch()
	{
		churchLastUsedTime = Game.Instance.GetAbsoluteMachineTime ();
		GameManager.Instance.SaveGame ();
	}

	// Use Craft
	public void UseCraft()
	{
    	craftLastUsedTime = Game.Instance.GetAbsoluteMachineTime();
		GameManager.Instance.SaveGame ();
	}

	// Use Fair
	public void UseFair()
	{
    	fairLastUsedTime = Game.Instance.GetAbsoluteMachineTime();
		GameManager.Instance.SaveGame ();
	}
}
