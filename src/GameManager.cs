/*
 * Loads server-supplied game definitions and settings, saves and restores the player's farm, and
 * paces recurring background work for the whole session. Start asks NetworkManager for
 * definitions, and the JSON replies are parsed by InitGameDefinitions and InitProductDefinitions
 * into static lists. A successful parse raises OnGameDefInit, whose handler sets gotDefinitions,
 * and the loading coroutines wait on that flag before reading save data. SaveGame packs
 * PlayerInfo, TownInfo and QuestManager state into one JSON dictionary, writes it to a per-user
 * file and uploads it; LoadFarmData reads the same shape back. The Get...Definition lookups scan
 * the static lists linearly, and Update drives crystal polling, inbox retrieval and autosave from
 * Time.time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using Facebook.MiniJSON;


public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake and cleared in OnApplicationQuit; any later copy destroys itself, so
	/// Instance keeps pointing at the surviving object.
	/// </summary>
	private static GameManager instance;

    public delegate void GameDefsInitDelegate();
    /// <summary>
    /// Raised at the end of a successful InitGameDefinitions, after every definition list has been
    /// assigned; this class subscribes GotGameDefs to it in OnEnable.
    /// </summary>
    public static event GameDefsInitDelegate OnGameDefInit;

    public delegate void GameDefsInitFailDelegate();
    /// <summary>
    /// Raised when a definitions or products reply has no status, when the game-definitions status
    /// is zero, and from GotGameDefsFailed.
    /// </summary>
    public static event GameDefsInitFailDelegate OnGameDefInitFail;

    public static PlayerInfo playerInfo;
    public GameObject customAlertPrefab;

	public static GameManager Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// These flags and intervals are inspector defaults until InitGameSettings overwrites them with
	/// values from the server.
	/// </summary>
	public bool showChartboost = true;
	public bool showW3i = true;
	public bool showVideos = true;
	public bool showAds = true;
    public bool showOfferwall = true;
	/// <summary>
	/// Both intervals are in seconds (43200 = 12 * 3600); InitGameSettings restores these defaults
	/// whenever the server sends zero or a negative value.
	/// </summary>
	public int featureAdInterval = 43200; //Default to 12hrs
	public int offerInterval = 21600; //Default to 6 hrs
    public bool enablePostOffice = true;
    public bool forceUpdate = false;
    public bool gotDefinitions = false;
    public bool isPaidUser = false;
    public int vetCost = 20;
    public string twitterHandle = string.Empty;
    public string serverVersion = string.Empty;
    /// <summary>
    /// Seconds between crystal balance polls, checked in Update against s_lastCrystalUpdateTime.
    /// </summary>
    public int crystalUpdateInterval = 180;
    public int saveGameInterval = 30; //save game every 30 seconds
    /// <summary>
    /// Filled from the server's lastSaveTime; LoadFromFile compares it with the local
    /// save_timestamp, and a value of zero skips that comparison.
    /// </summary>
    public ulong serverLastSaveGameTimestamp = 0;
    public static int crystalRate;
    public int offerID;
    public string offerDesciption = string.Empty;
    public ulong offerEndTimestamp = 0;
    public MainMenu MainMenuController;
    /// <summary>
    /// Copy of Time.time from the latest Update, read by GetNormalizedTime.
    /// </summary>
    private float _gameTime = 0;

    /// <summary>
    /// Starting at -180 puts the first poll right after launch: at Time.time 0 the gap is exactly
    /// 180, which is not greater than the default interval, so the poll fires on the first frame
    /// whose time is above zero.
    /// </summary>
    private static float s_lastCrystalUpdateTime = -180; //default to 180 seconds behind last poll

    /// <summary>
    /// GetNormalizedTime uses this as the cycle length in Time.time units, so one full cycle spans
    /// 1440 seconds of play.
    /// </summary>
    public static float kTIME_SCALE = 1440; // total minutes per day (1440 = 60 * 24)
    /// <summary>
    /// True while another farm is shown; SaveGame returns early and LoadFarmData skips quests,
    /// orders and VerifyData while it is set.
    /// </summary>
    public bool isVisiting;

    /// <summary>
    /// Every definition holder stays null until InitGameDefinitions finds its key; the object lists
    /// hold raw deserialized dictionaries, while the sheep and dog lists hold parsed typed
    /// definitions.
    /// </summary>
    public static List<object> s_BuildingDefinitions = null;     //BuildingTypeDefinitions
    public static List<SheepTypeDefinition> s_SheepDefinitions = null;     //SheepTypeDefinitions
    public static List<DogTypeDefinition> s_DogDefinitions = null; //dog definitions
    public static List<object> s_QuestDefinitons = null;		//QuestTypeDefinitions
    public static List<object> s_LevelDefintions = null;		//LevelDefinitions
    public static List<object> s_AchievementsDefinitions = null; //Achievement Defs
    public static List<object> s_GiftDefinitions = null;//Gift Definitions
    public static List<object> s_CraftDefinitions = null;//Craft Definitions
    public static List<object> s_StoreDefinitions = null;//Store Definitions
    public static List<object> s_SheepStoreDefinitions = null;
    public static List<object> s_ItemTypeDefinitions = null;     //ItemTypeDefinitions
    public static List<object> s_IapDefs = null;     //IAP product definitions
    /// <summary>
    /// Keyed by order type name, as read by GetRewardInfoForOrderType.
    /// </summary>
    public static Dictionary<string, object> s_OrderDefinitions = null;
    /// <summary>
    /// Keyed by level number as a string, as read by GetDogTrainCostForLevel.
    /// </summary>
    public static Dictionary<string, object> s_DogTrainCosts = null;
    public static List<object> s_FarmCosts = null;

	/// <summary>
	/// Written to the save as "ids" and reloaded plus one; it forms the upper 32 bits of every
	/// GenerateUID result.
	/// </summary>
	public static ulong g_GameID;

    public List<object> inboxItems;
    /// <summary>
    /// Blocks a second upload while one is in flight: it is set before UpdateData and cleared in
    /// that call's callback, so a save made meanwhile still writes the local file but sends
    /// nothing.
    /// </summary>
    public static bool isSaving = false;
    /// <summary>
    /// Both timestamps are Time.time seconds that start at zero, so the first inbox request comes
    /// after 60 seconds and the first autosave after saveGameInterval seconds.
    /// </summary>
    private static float s_lastInboxRetrieval;
    private static float s_lastSaveTime;

	/// <summary>
	/// Caps the frame rate and keeps a single GameManager across scene loads; a duplicate from a
	/// later scene destroys its own GameObject instead of replacing the first.
	/// </summary>
	private void Awake()
	{
        Application.targetFrameRate = 60;
		if(instance == null)
		{
            DontDestroyOnLoad(gameObject);
			instance = this;
		}
		else if(instance != this)
		{
			Destroy(gameObject);
		}
	}

	private void OnApplicationQuit()
	{
        Debug.Log("OnApplicationQuit");
        if (null != Instance)
        {
            // The save goes through Instance, so it has to run before the reference is cleared
            // below.
            Instance.SaveGame();
        }
		instance = null;
	}

    /// <summary>
    /// The flag is not checked, so a save happens both when the app pauses and when it resumes;
    /// SaveGame itself returns early until the game is initialized.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        Instance.SaveGame();
    }

    /// <summary>
    /// Each gain of focus counts as a launch in PlayerPrefs. The rating prompt appears on every
    /// tenth count until s_rated exists, for example when the count moves from 19 to 20, and both
    /// buttons in RateUs set s_rated. Reminder notifications are rescheduled each time.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            int launchCount = 0;
            if (PlayerPrefs.HasKey("s_launch_count"))
            {
                launchCount = PlayerPrefs.GetInt("s_launch_count");
            }
            launchCount++;
            PlayerPrefs.SetInt("s_launch_count", launchCount);
            PlayerPrefs.Save();

            bool rated = PlayerPrefs.HasKey("s_rated");
            if (launchCount >= 10 && launchCount % 10 == 0 && !rated)
            {
                RateUs();
            }
            UpdateReminder();
        }
    }

    /// <summary>
    /// Paired with OnDisable so a disabled or destroyed instance stops receiving the static events
    /// and repeated enabling does not stack handlers.
    /// </summary>
    void OnEnable()
    {
        OnGameDefInit += GotGameDefs;
        OnGameDefInitFail += HandleOnGameDefInitFail;
        NetworkManager.OnLoadGameFailed += HandleGameLoadFail;
    }

    void OnDisable()
    {
        OnGameDefInit -= GotGameDefs;
        OnGameDefInitFail -= HandleOnGameDefInitFail;
        NetworkManager.OnLoadGameFailed -= HandleGameLoadFail;
    }

    /// <summary>
    /// Game definitions are requested first. With a MainMenu assigned, the spinner shows, a player
    /// without local info gets the new-game screen and intro movie, and anyone else gets the
    /// saved-game screen. Product definitions are requested only when a menu is present.
    /// </summary>
    private void Start()
    {
        NetworkManager.Instance.GetGameDefinitions();

        if(MainMenuController)
        {
            MainMenuController.ShowSpinner();
            if (!PlayerInfo.Instance.LoadPlayerInfoFromDevice() && MainMenuController)
            {
                MainMenuController.ShowNewGame();
                MainMenuController.PlayMovie();
            }
            else
            {
                MainMenuController.ShowSaveGame();
            }
            NetworkManager.Instance.GetProductDefinitions();
        }
    }

    void HandleOnGameDefInitFail()
    {
        Debug.Log("Failed to initialize game");
    }

    void HandleGameLoadFail()
    {
        // Uses the static ShowCustomMessage, which shows nothing if no TopPanel object exists yet.
        ShowCustomMessage("Failed to load previous game from server. Please start a new game.", null, null);
    }

	public static string AppVersion()
	{
		return Application.version;
	}

    public static string GameDefVersion()
    {
        // A fixed string in code, not read from the server reply.
        return "2.0";
    }

    /// <summary>
    /// Hides the splash and loading panel after a load. When the server holds a newer save,
    /// confirming restarts loading through LoadFromServer, and cancelling keeps the game already
    /// loaded, since that callback does nothing.
    /// </summary>
    public void GameLoaded(bool newerGameOnServer)
    {
        MainMenuController.HideSplash();

        if(null != HUD.Instance)
        {
            HUD.Instance.loadingPanel.SetActive(false);
        }

        if(newerGameOnServer)
        {
            ShowCustomMessage("We detected a newer saved game on the server, would you like to load it? Warning: the current game will be erased.",
                () => {
                    MainMenuController.ShowSplash();
                    MainMenuController.ShowSpinner();
                    // The coroutine is started by its name string, so renaming LoadFromServer
                    // without changing this string makes the call fail.
                    StartCoroutine("LoadFromServer");
                },
                () => {
                


                });
        }
    }

    void GotGameDefs()
    {
        Debug.Log("Got game defs");

        // Setting this flag releases the LoadFromServer and LoadFromFile coroutines that poll it
        // each frame.
        gotDefinitions = true;
    }

    /// <summary>
    /// Clears the flag so waiting coroutines keep waiting, asks NetworkManager to check
    /// connectivity, then raises the failure event only if it has subscribers.
    /// </summary>
    public void GotGameDefsFailed()
    {
        Debug.Log("Failed to retrieve game defs");
        gotDefinitions = false;
        NetworkManager.Instance.CheckForInternetConnection();
        if (OnGameDefInitFail != null)
        {
            OnGameDefInitFail();
        }
    }

    //Game Server Settings
    public void InitGameSettings(Dictionary<string, object> dict)
    {
        // Every key below is read with the indexer, so each must be present in the settings
        // dictionary or a KeyNotFoundException stops the remaining assignments.
        Debug.Log("Init GameSettings");
        showChartboost = syUtils.GetAsBool (dict["show_chartboost"]);
        showVideos = syUtils.GetAsBool (dict["show_videos"]);
        showW3i = syUtils.GetAsBool (dict["show_w3i"]);
		showAds = syUtils.GetAsBool (dict["show_ads"]);
        showOfferwall = syUtils.GetAsBool(dict["show_offerwall"]);
		featureAdInterval = syUtils.GetAsInt(dict["crosspromo_interval"]);
		offerInterval = syUtils.GetAsInt(dict["offer_interval"]);
        enablePostOffice = syUtils.GetAsBool(dict["enable_postoffice"]);
        forceUpdate = syUtils.GetAsBool(dict["force_update"]);
		isPaidUser = syUtils.GetAsBool(dict["paid"]);
        vetCost = syUtils.GetAsInt(dict["vet_cost"]);
        twitterHandle = dict["twitter"].ToString();
        serverVersion = dict["version"].ToString();
        serverLastSaveGameTimestamp = syUtils.GetAsLong(dict["lastSaveTime"]);

		// Non-positive values fall back to defaults: a crosspromo_interval of 0 becomes 43200
		// seconds, and a vet_cost of -5 becomes 20.
		if(featureAdInterval <= 0)
			featureAdInterval = 43200;// Default to 12 hrs

		if(offerInterval <= 0)
			offerInterval = 21600; //Default to 6hrs

        if (crystalUpdateInterval <= 0)
            crystalUpdateInterval = 180;

        if (vetCost <= 0)
            vetCost = 20;

        // Compares the server's Android version with the bundle version code; only a larger server
        // value prompts the player, and an equal or smaller one shows nothing.
        int androidVersion = syUtils.GetAsInt(dict["android_version"]);
        if(androidVersion > TrackedBundleVersion.CurrentAndroidBundleVersionCode)
        {
            // This local reads force_update again and decides which dialog appears; the forced one
            // passes no cancel callback.
            bool forceUpdate = syUtils.GetAsBool(dict["force_update"]);
            if(forceUpdate)
            {
                ShowCustomMessage("A newer version of Tiny Sheep is available, updating is required to continue playing.",
                    () => {
                        // Opens the store page for this app's bundle identifier.
                        Application.OpenURL("http://play.google.com/store/apps/details?id=" + Application.bundleIdentifier);
                    },
                    null);
            }
            else
            {
                ShowCustomMessage("A newer version of Tiny Sheep is available, update now?",
                    () => {
                        Application.OpenURL("http://play.google.com/store/apps/details?id=" + Application.bundleIdentifier);
                    },
                    () => {
                    
                    });
            }
        }
    }


	//Init all the product definitions
    public void InitProductDefinitions(string responseText)
    {
        // Product replies count as successful when status is nonzero. Each optional key is
        // assigned only when present, so offer data from an earlier call stays in place when a
        // later reply omits it.
        Dictionary<string, object> dict = (Dictionary<string, object>)Json.Deserialize(responseText);

        ///////////////////Parse status message////////////////////////
        if (dict == null || !dict.ContainsKey("status"))
        {
            Debug.Log("Unable to retrieve game defs");
            OnGameDefInitFail();
            return;
        }
        else
        {
            // Status is converted to text and parsed, so it works whether the deserializer
            // produced an integer type or a string.
            int status = int.Parse(dict["status"].ToString());
            if (status != 0)
            {
                object tempObj;
                if (dict.TryGetValue("offer", out tempObj))
                {
                    offerID = syUtils.GetAsInt(dict["offer"]);
                }
                if (dict.TryGetValue("desc", out tempObj))
                {
                    // The direct cast requires "desc" to be a string; any other type throws
                    // InvalidCastException.
                    offerDesciption = (string)tempObj;
                }
                if (dict.TryGetValue("end", out tempObj))
                {
                    offerEndTimestamp = syUtils.GetAsLong(dict["end"]);
                }
                if (dict.TryGetValue("storeItems", out tempObj))
                {
                    s_IapDefs = (List<object>) tempObj;
                }
            }
            else
            {
                Debug.Log("Unable to retrieve products_def");
            }
        }
    }

	//Init all the game definitions
    public void InitGameDefinitions(string responseText)
    {
        // Parses the game-definitions reply. A nonzero status means success, each known key
        // replaces its static holder only when present, and the success event fires after all keys
        // are handled. A missing status or a status of zero raises the failure event instead.
        Dictionary<string, object> dict = (Dictionary<string, object>)Json.Deserialize(responseText);

        ///////////////////Parse status message////////////////////////
        if (dict == null || !dict.ContainsKey("status"))
        {
            Debug.Log("Unable to retrieve game defs");
            OnGameDefInitFail();
            return;
        }
        else
        {
            int status = int.Parse(dict["status"].ToString());
            if(status != 0)
            {
                object tempObj;
                if(dict.TryGetValue("buildings",out tempObj))
                {
                    s_BuildingDefinitions = (List<object>) tempObj;

                    // Orders buildings by ascending required level, taken from the first entry of
                    // a "levels" list when one exists, otherwise from a top-level level_required,
                    // and 0 when neither exists. Requirements 5, none and 2 sort as none(0), 2, 5.
                    // List.Sort is not stable, so equal requirements may change relative order.
                    s_BuildingDefinitions.Sort((p1, p2) => {
                        Dictionary<string, object> d1 = (Dictionary<string, object>)p1;
                        Dictionary<string, object> d2 = (Dictionary<string, object>)p2;

                        int d1_req = 0;
                        int d2_req = 0;
                        if(d1.ContainsKey("levels"))
                        {
                            List<object> levels = (List<object>) d1["levels"];
                            // Only the first level entry counts, so the list must have at least
                            // one element or the index throws.
                            Dictionary<string, object> level = (Dictionary<string, object>) levels[0];
                            if(null != level)
                            {
                                d1_req = syUtils.GetAsInt(level["level_required"]);
                            }
                        }
                        else if(d1.TryGetValue("level_required", out tempObj))
                        {
                            d1_req = syUtils.GetAsInt(tempObj);
                        }

                        if (d2.ContainsKey("levels"))
                        {
                            List<object> levels = (List<object>)d2["levels"];
                            Dictionary<string, object> level = (Dictionary<string, object>)levels[0];
                            if (null != level)
                            {
                                d2_req = syUtils.GetAsInt(level["level_required"]);
                            }
                        }
                        else if (d2.TryGetValue("level_required", out tempObj))
                        {
                            d2_req = syUtils.GetAsInt(tempObj);
                        }

                        return d1_req.CompareTo(d2_req);
                    });
                }
                if(dict.TryGetValue("levels", out tempObj))
                {
                    s_LevelDefintions = (List<object>)tempObj;
                }
                if(dict.TryGetValue("quests", out tempObj))
                {
                    s_QuestDefinitons = (List<object>) tempObj;
                }
                if(dict.TryGetValue("achievements", out tempObj))
                {
                    s_AchievementsDefinitions = (List<object>) tempObj;
                }
                if(dict.TryGetValue("sheepTypes", out tempObj))
                {
                    // A fresh typed list is built on each parse, so sheep definitions from an
                    // earlier call are dropped rather than merged.
                    s_SheepDefinitions = new List<SheepTypeDefinition>();
                    List<object> sheepDict = (List<object>) tempObj;
                    for(int i=0;i<sheepDict.Count;i++)
                    {
                        s_SheepDefinitions.Add(SheepTypeDefinition.Parse(sheepDict[i]));
                    }
                }
                if (dict.TryGetValue("dogTypes", out tempObj))
                {
                    List<object> dict_types = (List<object>)tempObj;
                    s_DogDefinitions = new List<DogTypeDefinition>();
                    for (int i = 0; i < dict_types.Count; i++)
                    {
                        s_DogDefinitions.Add(DogTypeDefinition.Parse(dict_types[i]));
                    }
                }
                if(dict.TryGetValue("itemTypes", out tempObj))
                {
                    s_ItemTypeDefinitions = (List<object>) tempObj;

                    // Item types are sorted by level_required ascending; here the key is read
                    // directly, so every item type must carry it.
                    s_ItemTypeDefinitions.Sort((p1, p2) => {
                        Dictionary<string, object> d1 = (Dictionary<string, object>)p1;
                        Dictionary<string, object> d2 = (Dictionary<string, object>)p2;

                        int d1_req = syUtils.GetAsInt(d1["level_required"]);
                        int d2_req = syUtils.GetAsInt(d2["level_required"]);

                        return d1_req.CompareTo(d2_req);
                    });
                }
                if(dict.TryGetValue("giftTypes", out tempObj))
                {
                    s_GiftDefinitions = (List<object>) tempObj;
                }
                if(dict.TryGetValue("craftTypes", out tempObj))
                {
                    s_CraftDefinitions = (List<object>) tempObj;
                }
                if(dict.TryGetValue("storeItems", out tempObj))
                {
                    s_StoreDefinitions = (List<object>) tempObj;
                }
                if(dict.TryGetValue("buySheepTypes", out tempObj))
                {
                    s_SheepStoreDefinitions = (List<object>) tempObj;
                    // Logs counts for the sheep store and order definitions as a quick check that
                    // those sections arrived.
                    Debug.Log("BuySheepItems: " + s_SheepStoreDefinitions.Count);
                }
                if(dict.TryGetValue("orderTypes", out tempObj))
                {
                    s_OrderDefinitions = (Dictionary<string, object>) tempObj;
                    Debug.Log("OrderTypes: " + s_OrderDefinitions.Count);
                }
                if(dict.TryGetValue("dogTrainCosts", out tempObj))
                {
                    s_DogTrainCosts = (Dictionary<string, object>) tempObj;
                }
                if(dict.TryGetValue("farmCosts", out tempObj))
                {
                    s_FarmCosts = (List<object>) tempObj;
                }
                // Raised only after every section is assigned, so subscribers can rely on all the
                // lists that the reply contained.
                if (OnGameDefInit != null)
                {
                    OnGameDefInit();
                }

            }
			else
			{
				Debug.Log("Unable to retrieve game defs");
				OnGameDefInitFail();
			}
        }
    }

    public void SaveGame()
    {
        // Saving is skipped silently until the game exists and is initialized, while visiting
        // another farm, and when no PlayerInfo exists.
        if (Game.Instance == null)
        {
            return;
        }
        if (!Game.Instance.isInitialized)
        {
            return;
        }
        if(isVisiting)
        {
            return;
        }
        Debug.Log("Saving Game");
        PlayerInfo player = PlayerInfo.Instance;
        if(player == null)
        {
            return;
        }

        // The current farm is encoded before the surrounding dictionary is built; it is placed
        // into the farms list below.
        Dictionary<string, object> farmInfo = player.encodeFarmInfo();

        string appVersion = GameManager.AppVersion();

        Dictionary<string, object> farmDict = new Dictionary<string, object>();
        Dictionary<string, object> townInfo = TownInfo.Instance.encodeTownInfo();
        if (townInfo != null)
        {
            farmDict.Add("town_map", townInfo);
        }

        // Negative cash is saved as 0, so a balance of -50 is written as 0.
        int cash = Mathf.Clamp(player.cash, 0, int.MaxValue);

        // This timestamp is what LoadFromFile compares against the server's last save time.
        farmDict.Add("save_timestamp", Game.Instance.GetAbsoluteMachineTime());
        farmDict.Add("ids", GameManager.g_GameID);
        farmDict.Add("cash", cash);
        farmDict.Add("player_level", player.level);
        farmDict.Add("player_exp", player.exp);
        farmDict.Add("fair_score", player.fairScore);
        farmDict.Add("app_version", appVersion);
        farmDict.Add("platform", "facebook");
        farmDict.Add("player_id", player.uid);
        farmDict.Add("current_farm", player.currentFarmIndex);
        farmDict.Add("clan_id", player.clanID);

        Dictionary<string,object> questDict = QuestManager.Instance.Encode();

        farmDict.Add("quest_dict",questDict);
        if(null != PlayerInfo.Instance._orders && PlayerInfo.Instance._orders.Count > 0)
        {
            farmDict.Add("orders", PlayerInfo.Instance._orders);
        }

        // An existing list shorter than four gains one null slot per save, while a missing list
        // starts with four null slots. The current farm is then written into its slot, so
        // currentFarmIndex must be smaller than the list's count.
        List<Dictionary<string, object>> farms = null;
        if (PlayerInfo.Instance.farms != null)
        {
            farms = PlayerInfo.Instance.farms;
            if (farms.Count < 4)
            {
                farms.Add(null);
            }
        }
        else
        {
            farms = new List<Dictionary<string, object>>(4);
            for (int i = 0; i < 4; i++)
            {
                farms.Add(null);
            }
        }

        farms[PlayerInfo.Instance.currentFarmIndex] = farmInfo;
        // The updated list is stored back on PlayerInfo, so later saves and LoadFarmWithIndex see
        // the current farm's latest data.
        PlayerInfo.Instance.farms = farms;

        farmDict.Add("farm", farms);

        // One JSON string serves both the local file and the upload, so both copies match.
        string saveData = Json.Serialize(farmDict);

        string saveFile = Application.persistentDataPath + "/" + player.uid + ".sav";
        Debug.Log("Saved to" + saveFile);
        // The file is written before the upload, so a local copy exists even when the upload is
        // skipped or fails.
        File.WriteAllText(saveFile, saveData);

        if(!isSaving && null != NetworkManager.Instance)
        {
            isSaving = true;

            NetworkManager.Instance.UpdateData(saveData, success => {
                if(!success)
                {
                    Debug.Log("Failed to save game");
                }
                isSaving = false;
            });
        }
    }
    
    public string GetPlayerSaveFilePath(string userID)
    {
        // Must produce the same path SaveGame writes to, so LoadFromFile can find the save.
        return Application.persistentDataPath + "/" + userID + ".sav";
    }

    /// <summary>
    /// Applies a save dictionary to PlayerInfo and related managers. Scalar fields change only when
    /// their key exists, so missing keys leave current values untouched. Returns false when "farm"
    /// is absent or resolves to null, and true once everything is applied and the game is marked
    /// initialized.
    /// </summary>
    public bool LoadFarmData(Dictionary<string,object> dict)
    {
        PlayerInfo player = PlayerInfo.Instance;
        object obj;
        ///////////////Cash
        bool found = dict.TryGetValue("cash", out obj);
        if (found)
        {
            player.cash = syUtils.GetAsInt(obj);
        }
        ///////////Player Level
        found = dict.TryGetValue("player_level", out obj);
        if(found)
        {
            PlayerInfo.Instance.level = syUtils.GetAsInt(obj);
        }
        //////////Player Exp
        found = dict.TryGetValue("player_exp", out obj);
        if (found)
        {
            player.exp = syUtils.GetAsInt(obj);
        }
        ///Fair Score
        found = dict.TryGetValue("fair_score", out obj);
        if(found)
        {
            player.fairScore = syUtils.GetAsInt(obj);
        }

        found = dict.TryGetValue("clan_id", out obj);
        if(found)
        {
            // The direct cast requires clan_id to be a string.
            player.clanID = (string)obj;
        }
        //current farm
        int currentFarm = 0;
        if (dict.ContainsKey("current_farm"))
        {
            currentFarm = syUtils.GetAsInt(dict["current_farm"]);
        }
        //"farm" = Dictionary<string, object>

        Dictionary<string, object> farm = null;
        found = dict.TryGetValue("farm", out obj);
        // The farm index is updated before the farm data is checked, so it changes even when this
        // method returns false.
        PlayerInfo.Instance.currentFarmIndex = currentFarm;
        if (found)
        {
            // An exact type match is used: a single farm dictionary is wrapped into a four-slot
            // list with the farm at slot 0 and three null slots.
            if(obj.GetType() == typeof(Dictionary<string, object>))
            {
                farm = (Dictionary<string, object>) obj;
                List<Dictionary<string,object>> farms = new List<Dictionary<string, object>>(4);
                farms.Add(farm);//add this farm in, then add 3 null ones
                //add three empty placeholders
                for(int i=0;i<3;i++)
                {
                    farms.Add(null);
                }
                PlayerInfo.Instance.farms = farms;
            }
            else if(obj.GetType() == typeof(List<object>))
            {
                List<object> temp = (List<object>) obj;
                List<Dictionary<string,object>> farms = new List<Dictionary<string, object>>();
                // A farm list is copied slot by slot, null entries included, and the current farm
                // is picked by current_farm, which must be a valid index.
                foreach(Dictionary<string, object> f in temp)
                {
                    farms.Add(f);
                }
                PlayerInfo.Instance.farms = farms;
                farm = farms[currentFarm];
            }
            if(farm == null)
            {
                return false;
            }
        }
        else//no "farm"
        {
            return false;
        }

        PlayerInfo.Instance.parseFarmInfo(farm);

        ////Town Map Info
        found = dict.TryGetValue("town_map", out obj);
        if (found)
        {
            var townMapDict = (Dictionary<string, object>)obj;
            TownInfo.Instance.parseTownInfo(townMapDict);
        }
        //ids
        found = dict.TryGetValue("ids", out obj);
        if(found)
        {
            // The saved id is advanced by one so that UIDs made this session, whose counter
            // restarts at zero, get a different upper half from those of the previous session.
            g_GameID = syUtils.GetAsLong(obj);
            g_GameID++;
        }
        //quests
        if(!Instance.isVisiting)
        {
            if(dict.ContainsKey("quest_dict"))
            {
                Dictionary<string,object> questDict = (Dictionary<string,object>) dict["quest_dict"];
                QuestManager.Instance.Load(questDict);
            }
            if(dict.ContainsKey("orders"))
            {
                List<object> orders =  (List<object>) dict["orders"];
                PlayerInfo.Instance.LoadOrders(orders);
            }

            VerifyData();
        }

        // Marking the game initialized is what lets SaveGame run.
        Game.Instance.isInitialized = true;

        return true;
    }

    /// <summary>
    /// Treats the summed reward_exp_count of completed quests as the minimum experience and raises
    /// the player's experience to it if lower. It then climbs levels from 0 while that minimum
    /// meets the next level's requirement and the level is below the level-definition count. With
    /// requirements 0, 100 and 250 for levels 1 to 3 and a minimum of 120, it stops at level 2. A
    /// missing level returns -1, which always passes, so only the max-level check ends the loop
    /// then.
    /// </summary>
    public void VerifyData()
    {
        //verify exp so the player never levels improperly.
        int expectedExp = 0;
        int level = 0;
        List<QuestInfo> completedQuests = QuestManager.Instance.GetCompletedQuests();
        foreach(QuestInfo qi in completedQuests)
        {
            Dictionary<string,object> qDef = Instance.GetQuestDefinition(qi.questID);
            expectedExp += syUtils.GetAsInt(qDef["reward_exp_count"]);
        }
        if(PlayerInfo.Instance.exp < expectedExp)
        {
            Debug.Log("Expected EXP not equal to actual- fixing");
            PlayerInfo.Instance.exp = expectedExp;
        }

        bool exitLoop = false;
        while(!exitLoop)
        {
            int nextLevel = level + 1;
            int reqExp = Instance.GetExpRequiredForLevel(nextLevel);
            
            if(expectedExp >= reqExp && level < Instance.GetMaxLevel())
            {
                level = nextLevel;
            }
            else
                exitLoop = true;
        }
        // Only raises a level that is too low, and then refreshes active quests so quests gated by
        // the new level become available.
        if(PlayerInfo.Instance.level < level)
        {
            PlayerInfo.Instance.level = level;
            QuestManager.Instance.UpdateActiveQuests();
		}
    }
    //first step in loading the farm from the file
    public void LoadUserFarm()
    {
        // First loading step; LoadFromFile is started by its name string.
        Debug.Log("Loading farm");
        StartCoroutine("LoadFromFile");
    }

    /// <summary>
    /// Waits one frame at a time until definitions arrive, then asks the server for this player's
    /// save.
    /// </summary>
    IEnumerator LoadFromServer()
    {
        while (!gotDefinitions)
        {
            yield return null;
        }

        NetworkManager.Instance.RequestFetchSaveGame(PlayerInfo.Instance.uid);
    }

	//second step in loading the farm
	IEnumerator LoadFromFile()
	{
        // Waits for definitions, and waits one extra frame if the player is not initialized. With
        // no local save file it falls back to the server. Otherwise it loads the file, and when
        // the server's last save time is above the local save_timestamp, for example 1700 against
        // 1650, it passes true to GameLoaded so the player is offered the newer save.
        while(!gotDefinitions)
        {
            yield return null;
        }
        PlayerInfo player = PlayerInfo.Instance;
        if(!player.isInitialized)
        {
            yield return null;
        }

        string filePath = GetPlayerSaveFilePath(player.uid);
        bool saveFileExists = File.Exists(filePath);
        if (!saveFileExists)
        {
            Debug.Log(filePath + " does not exist!");
            NetworkManager.Instance.RequestFetchSaveGame(PlayerInfo.Instance.uid);
        }
        else
        {
            Debug.Log("Loading game from file: " + filePath);
            string jsonStr = File.ReadAllText(filePath);
            Debug.Log(jsonStr);
            Dictionary<string, object> dict = (Dictionary<string, object>)Json.Deserialize(jsonStr);
            bool wasLoaded = LoadFarmData(dict);
            if (wasLoaded)
            {
                bool newerGameOnServer = false;
                //Check for newer save on server
                if(serverLastSaveGameTimestamp > 0)
                {
                    ulong localSaveTimestamp = syUtils.GetAsLong(dict["save_timestamp"]);
                    Debug.Log("ServerLastSaveTime: " + serverLastSaveGameTimestamp + " LocalLastSaveTime: " + localSaveTimestamp);
                    if(serverLastSaveGameTimestamp > localSaveTimestamp)
                    {
                        newerGameOnServer = true;
                    }
                }
                GameLoaded(newerGameOnServer);
            }
        }
    }

	/// <summary>
	/// Does nothing but log unless definitions are loaded, so callers must invoke it again after
	/// OnGameDefInit.
	/// </summary>
	public void StartGame()
	{
        //wait until game defs are there
        if (gotDefinitions)
        {
            Debug.Log("Starting game");
            Game.Instance.Init();
            PlayerInfo.UpdateCrystalBalance(null);
            NetworkManager.Instance.RequestGetInbox();
        }
        else
        {
            Debug.Log("ERROR: Game Definitions not yet loaded");
            return;
        }
        

    }

    /// <summary>
    /// Switches the HUD into visiting mode before checking the data. A "farm" value may be one
    /// dictionary or a list, in which case the first entry is shown. When no farm is found,
    /// ReturnToOwnFarm restores the HUD. The return value only reports whether the "farm" key
    /// existed.
    /// </summary>
    public bool LoadFriendFarm(Dictionary<string, object>dict)
    {
        HUD hud = HUD.Instance;
        hud.returnToFarmButton.gameObject.SetActive(true);
        hud.buildButton.gameObject.SetActive(false);
        hud.HideButtonPanel();
        hud.toggleMenuButton.interactable = false;
        hud.HideQuestButton();
        hud.showBuySheepMenuButton.interactable = false;
        hud.showBuyCoinsButton.interactable = false;


        object obj;
        bool found = dict.TryGetValue("farm", out obj);
        
        if (found)
        {
            isVisiting = true;
            Dictionary<string, object> farm = null;
            if(obj.GetType() == typeof(Dictionary<string, object>))
            {
                farm = (Dictionary<string, object>) obj;
            }
            else if(obj.GetType() == typeof(List<object>))
            {
                List<object> temp = (List<object>) obj;
                farm = (Dictionary<string,object>) temp[0];//take first
            }
            
            if(farm != null)
            {
                PlayerInfo.Instance.parseFarmInfo(farm);
            }
            else
            {
                HUD.Instance.DisplayMessage("ERROR: Can't load this friend's farm!");
                ReturnToOwnFarm();
            }

            hud.loadingPanel.SetActive(false);

        }
        else
        {
            HUD.Instance.DisplayMessage("ERROR: Can't load this friend's farm!");
            ReturnToOwnFarm();
        }

        return found;
    }

    /// <summary>
    /// Restores the HUD controls hidden by LoadFriendFarm, shows the loading panel that GameLoaded
    /// hides later, and reloads the player's own farm from file.
    /// </summary>
    public void ReturnToOwnFarm()
    {
        HUD hud = HUD.Instance;
        hud.returnToFarmButton.gameObject.SetActive(false);
        hud.buildButton.gameObject.SetActive(true);
        hud.toggleMenuButton.interactable = true;
        hud.ShowQuestButton();
        hud.showBuySheepMenuButton.interactable = true;
        hud.showBuyCoinsButton.interactable = true;

        hud.loadingPanel.SetActive(true);
        Instance.LoadUserFarm();
        isVisiting = false;

        //quest to visit friend's farm
        QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_VisitFriend, 0, 1);
    }


	/// <summary>
	/// Shows nothing when no object named TopPanel exists, so messages raised before the UI loads
	/// are dropped. The alert is parented with worldPositionStays false so it takes the panel's
	/// layout; the prefab comes from Instance, which must exist.
	/// </summary>
	public static void ShowCustomMessage(string msg, CustomAlert.confirmBlock onConfirm = null, CustomAlert.cancelBlock onCancel = null)
	{
		GameObject topPanel = GameObject.Find ("TopPanel");
		if(topPanel != null)
		{
			GameObject customAlert = Instantiate(Instance.customAlertPrefab);
			customAlert.transform.localScale = Vector3.one;
			customAlert.transform.SetParent(topPanel.transform, false);
			customAlert.GetComponent<CustomAlert>().ShowWithMessage(msg, onConfirm, onCancel);
		}
	}

	// Update is called once per frame
	void Update()
    {
        // Three independent timers share Time.time. With crystalUpdateInterval 180 and a last poll
        // at 100, the next poll fires on the first frame after 280. The inbox is requested every
        // 60 seconds, and saves follow saveGameInterval.
        float timeVal = Time.time;

        _gameTime = timeVal;

        if (timeVal - s_lastCrystalUpdateTime > crystalUpdateInterval)
        {
            PlayerInfo.UpdateCrystalBalance(null);
            s_lastCrystalUpdateTime = timeVal;
        }
        if (timeVal - s_lastInboxRetrieval > 60)
        {
            NetworkManager.Instance.RequestGetInbox();
            s_lastInboxRetrieval = timeVal;
        }
        if(timeVal - s_lastSaveTime > saveGameInterval)
        {
            SaveGame();
            s_lastSaveTime = timeVal;
        }


    }

    /// <summary>
    /// Returns the position in the current cycle from 0 up to 1: a game time of 2000 gives 2000 %
    /// 1440 = 560, and 560 / 1440 is about 0.389.
    /// </summary>
    public float GetNormalizedTime()
    {
        // get time
        float dayTime = _gameTime % kTIME_SCALE;
        
        // compute normalized time
        return dayTime / kTIME_SCALE;
    }

    public int GetMaxLevel()
    {
        // Uses the number of level definitions as the top level, so level definitions must be
        // loaded before this is called.
        return s_LevelDefintions.Count;
    }

	/// <summary>
	/// Finds the level by its "level" field, not its list position. Returns -1 before definitions
	/// are loaded or for a level with no definition, such as one past the top level.
	/// </summary>
	public int GetExpRequiredForLevel(int level)
	{
        if (!gotDefinitions)
            return -1;

        for (int i = 0; i < s_LevelDefintions.Count; ++i)
		{
			Dictionary<string, object> currLevelDef = (Dictionary<string,object>) s_LevelDefintions[i];
            int currLevel = syUtils.GetAsInt(currLevelDef["level"]);
            if(currLevel == level)
            {
                return syUtils.GetAsInt(currLevelDef["exp"]);
            }
		}
		Debug.Log ("Max Level Reached");
		return -1;
	}

    /// <summary>
    /// Linear scan on "uid"; the first match wins, and null comes back when definitions are missing
    /// or nothing matches.
    /// </summary>
    public Dictionary<string, object> GetItemDefinition(int itemID)
    {
        if (s_ItemTypeDefinitions == null)
        {
            return null;
        }

        for (int i = 0; i < s_ItemTypeDefinitions.Count; i++)
        {
            Dictionary<string, object> defs = (Dictionary<string, object>)s_ItemTypeDefinitions[i];
            if (itemID == syUtils.GetAsInt(defs["uid"]))
            {
                return defs;
            }
        }
        
        return null;
    }

    public List<object> GetItemDefinitions()
    {
        return s_ItemTypeDefinitions;
    }

    public List<object> GetBuildingDefinitions()
    {
        return s_BuildingDefinitions;
    }

    public List<SheepTypeDefinition> GetSheepDefinitions()
    {
        return s_SheepDefinitions;
    }

    /// <summary>
    /// Same scan over the parsed sheep definitions, comparing each one's uid.
    /// </summary>
    public SheepTypeDefinition GetSheepDefinition(int itemID)
    {
        if (s_SheepDefinitions == null)
        {
            return null;
        }

        for (int i = 0; i < s_SheepDefinitions.Count; i++)
        {
            SheepTypeDefinition defs = s_SheepDefinitions[i];
            if (itemID == defs.uid)
            {
                return defs;
            }
        }
        
        return null;
    }

    public Dictionary<string, object> GetBuySheepDefinition(int itemID)
    {
        if (s_SheepStoreDefinitions == null)
        {
            return null;
        }

        for (int i = 0; i < s_SheepStoreDefinitions.Count; i++)
        {
            Dictionary<string, object> defs = (Dictionary<string, object>)s_SheepStoreDefinitions[i];
            if (itemID == syUtils.GetAsInt(defs["uid"]))
            {
                return defs;
            }
        }
        
        return null;
    }
    public List<object> GetBuySheepDefinitions()
    {
        return s_SheepStoreDefinitions;
    }


    /// <summary>
    /// Building definitions are keyed by "buildingtypeid" rather than "uid".
    /// </summary>
    public Dictionary<string,object> GetBuildingDefinition(int itemID)
    {
        if (s_BuildingDefinitions == null)
        {
            return null;
        }

        for (int i = 0; i < s_BuildingDefinitions.Count; i++)
        {
            Dictionary<string, object> defs = (Dictionary<string, object>) s_BuildingDefinitions[i];
            if (itemID == syUtils.GetAsInt(defs["buildingtypeid"]))
            {
                return defs;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks both definition shapes used by the building sort: the first entry of "levels" when
    /// level_count is positive, and a top-level level_required when present. Returns an empty list
    /// rather than null when definitions are missing.
    /// </summary>
    public List<Dictionary<string,object>> GetBuildingDefsForLevel(int level)
    {
        if(s_BuildingDefinitions == null)
        {
            return new List<Dictionary<string,object>>();
        }

        List<Dictionary<string,object>> buildingDefsForLevel = new List<Dictionary<string, object>>();
        for (int i = 0; i < s_BuildingDefinitions.Count; i++)
        {
            Dictionary<string, object> defs = (Dictionary<string, object>)s_BuildingDefinitions[i];
            int levelCount = syUtils.GetAsInt(defs["level_count"]);
            if (levelCount > 0)
            {
                List<object> levelInfo = (List<object>) defs["levels"];
                Dictionary<string, object> tempDef = (Dictionary<string, object>)levelInfo[0];
                if (level == syUtils.GetAsInt(tempDef["level_required"]))
                {
                    buildingDefsForLevel.Add(defs);
                }
            }
            if(defs.ContainsKey("level_required"))
            {
                if (level == syUtils.GetAsInt(defs["level_required"]))
                {
                    buildingDefsForLevel.Add(defs);
                }
            }
        }
        return buildingDefsForLevel;
    }

    public List<object> GetStoreDefinitions()
    {
        return s_StoreDefinitions;
    }

    public List<object> GetIAPDefinitions()
    {
        return s_IapDefs;
    }

    /// <summary>
    /// Matches by the "productid" value with Equals, so the stored value must be a string equal to
    /// productID.
    /// </summary>
    public Dictionary<string, object> GetIAPDefinition(string productID)
    {
        if(s_IapDefs == null)
        {
            return null;
        }

        foreach (Dictionary<string, object> defs in s_IapDefs)
        {
            if (defs["productid"].Equals(productID))
            {
                return defs;
            }
        }

        return null;
    }

    public Dictionary<string, object> GetStoreDefinition(int itemID)
    {
        if (s_StoreDefinitions == null)
        {
            return null;
        }

        for (int i = 0; i < s_StoreDefinitions.Count; i++)
        {
            Dictionary<string, object> defs = (Dictionary<string, object>)s_StoreDefinitions[i];
            if (itemID == syUtils.GetAsInt(defs["uid"]))
            {
                return defs;
            }
        }
        
        return null;

    }
    /// <summary>
    /// Quest definitions are keyed by "questid"; VerifyData relies on this lookup to total quest
    /// experience.
    /// </summary>
    public Dictionary<string,object> GetQuestDefinition(int itemID)
    {
        if(s_QuestDefinitons == null)
        {
            return null;
        }

		for(int i = 0; i < s_QuestDefinitons.Count; i++)
		{
            Dictionary<string,object> defs = (Dictionary<string,object>)s_QuestDefinitons[i];
            if(itemID == syUtils.GetAsInt(defs["questid"]))
            {
                return defs;
            }
		}

        return null;
    }

    public List<object> GetQuestDefinitions()
    {
        return s_QuestDefinitons;
    }

    /// <summary>
    /// Scans the parsed dog definitions by uid, returning null when none are loaded or none match.
    /// </summary>
    public DogTypeDefinition GetDogDefinition(int itemID)
    {
        if(s_DogDefinitions == null)
        {
            return null;
        }

        for(int i=0;i<s_DogDefinitions.Count;i++)
        {
            DogTypeDefinition defs = s_DogDefinitions[i];
            if(itemID == defs.uid)
            {
                return defs;
            }
        }

        return null;
    }

    public List<object> GetGiftDefinitions()
    {
        return s_GiftDefinitions;
    }

    public Dictionary<string, object> GetGiftDefinition(int itemID)
    {
        if (s_GiftDefinitions == null)
        {
            return null;
        }
        
        for (int i = 0; i < s_GiftDefinitions.Count; i++)
        {
            Dictionary<string, object> defs = (Dictionary<string, object>)s_GiftDefinitions[i];
            if (itemID == syUtils.GetAsInt(defs["uid"]))
            {
                return defs;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Includes every gift whose "level" is at or below the given level, so level 5 returns gifts
    /// for levels 1 through 5. Returns an empty list when definitions are missing.
    /// </summary>
    public List<Dictionary<string,object>> GetGiftsForLevel(int level)
    {
        List<Dictionary<string, object>> giftDefs = new List<Dictionary<string, object>>();
        if (s_GiftDefinitions == null)
        {
            return giftDefs;
        }

        for (int i = 0; i < s_GiftDefinitions.Count; i++)
        {
            Dictionary<string, object> defs = (Dictionary<string, object>)s_GiftDefinitions[i];
            int levelReq = syUtils.GetAsInt(defs["level"]);
            if (levelReq <= level)
            {
                giftDefs.Add(defs);
            }
        }

        return giftDefs;
    }

    public List<object> GetCraftDefinitions()
    {
        return s_CraftDefinitions;
    }

    public Dictionary<string, object> GetCraftDefinition(int itemID)
    {
        if (s_CraftDefinitions == null)
        {
            return null;
        }
        
        for (int i = 0; i < s_CraftDefinitions.Count; i++)
        {
            Dictionary<string, object> defs = (Dictionary<string, object>) s_CraftDefinitions[i];
            if (itemID == syUtils.GetAsInt(defs["uid"]))
            {
                return defs;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Same cumulative rule as GetGiftsForLevel, applied to craft definitions.
    /// </summary>
    public List<object> GetCraftsForLevel(int level)
    {
        List<object> availCrafts = new List<object>();
        if (s_CraftDefinitions != null)
        {
            foreach(Dictionary<string, object> d in s_CraftDefinitions)
            {
                int levelReq = syUtils.GetAsInt(d["level"]);
                if(levelReq <= level)
                {
                    availCrafts.Add(d);
                }
            }
        }
        
        return availCrafts;
    }

    /// <summary>
    /// Returns the "items" list of the matching order type, or null when the type has no mapped
    /// name.
    /// </summary>
    public List<object> GetItemsForOrderType(TradingPostMenu.OrderType type)
    {
        Dictionary<string, object> order = GetRewardInfoForOrderType(type);

        if(null != order)
        {
            return (List<object>)order["items"];
        }
        return null;
    }

    /// <summary>
    /// Maps each order type to its key in s_OrderDefinitions. Any other value leaves the name empty
    /// and returns null; a mapped name missing from the dictionary throws KeyNotFoundException.
    /// </summary>
    public Dictionary<string, object> GetRewardInfoForOrderType(TradingPostMenu.OrderType type)
    {
        string typeName = string.Empty;
        switch(type)
        {
        case TradingPostMenu.OrderType.Order_Clothing:
            typeName = "clothing";
            break;
        case TradingPostMenu.OrderType.Order_Wool:
            typeName = "wool";
            break;
        case TradingPostMenu.OrderType.Order_Flowers:
            typeName = "flowers";
            break;
        case TradingPostMenu.OrderType.Order_Toy:
            typeName = "toys";
            break;
        case TradingPostMenu.OrderType.Order_Hats:
            typeName = "hats";
            break;
        }

        if(typeName.Length > 0)
        {
            return (Dictionary<string, object>) s_OrderDefinitions[typeName];
        }
        return null;
    }

    /// <summary>
    /// Costs are keyed by the level as text, so level 3 looks up "3"; -1 means no cost is defined.
    /// </summary>
    public int GetDogTrainCostForLevel(int level)
    {
        object outStr;
        if(s_DogTrainCosts.TryGetValue(level.ToString(), out outStr))
        {
            return syUtils.GetAsInt(outStr);
        }
        return -1;
    }

    /// <summary>
    /// Returns null for an index outside the list or when farm costs are not loaded.
    /// </summary>
    public Dictionary<string,object> GetCostForFarm(int index)
    {
        if(index < 0 || s_FarmCosts == null || index >= s_FarmCosts.Count)
        {
            return null;
        }

        return (Dictionary<string,object>)s_FarmCosts[index];
    }

    public bool VisitFarm(Dictionary<string, object> dict)
    {
        // Set before loading so LoadFarmData skips quests and orders and SaveGame cannot overwrite
        // the player's own save; it is reset only if the load fails.
        isVisiting = true;
        bool wasLoaded = LoadFarmData(dict);
        if (!wasLoaded)
        {
            ShowCustomMessage("Unable to load farm!");
            isVisiting = false;
        }
        else
        {
            GameLoaded(false);
        }

        return wasLoaded;
    }

	/// <summary>
	/// Pre-increments the counter, so the first id of a session uses 1. With g_GameID 5, the first
	/// call returns (5 &lt;&lt; 32) | 1 = 21474836481.
	/// </summary>
	public static ulong GenerateUID()
	{
		ids++;
		return (g_GameID << 32) | ids;
	}

    /// <summary>
    /// Per-process counter that starts at zero on every launch; g_GameID keeps ids unique across
    /// sessions.
    /// </summary>
    static uint ids = 0;

    //schedule push notification
    public static void ScheduleNotification(string msg, ulong timeInSeconds, ulong startTimeStamp, string soundName)
    {
		    
        // Schedules an Android notification after timeInSeconds; startTimeStamp, truncated to int,
        // becomes the notification id that CancelNotification later uses.
        Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(timeInSeconds), Application.productName, msg, Color.green, (int)startTimeStamp, Assets.SimpleAndroidNotifications.NotificationIcon.Bell, false);
		
    }
    
    public void CancelNotification(ulong timestamp)
    {
		// The timestamp is truncated to int so it matches the id given when the notification was
		// scheduled.
		Assets.SimpleAndroidNotifications.NotificationManager.Cancel ((int)timestamp);
    }
    
    //Cancel all current valid push notifications
    public void CancelAllNotifications()
    {
		Assets.SimpleAndroidNotifications.NotificationManager.CancelAll ();
    }
    
    /// <summary>
    /// Cancels the three reminders from the previous run, whose ids are the stored timestamp plus
    /// 0, 1 and 2, then schedules three new ones with the same id pattern at 86400, 259200 and
    /// 864000 seconds. The new timestamp is stored as an int so the next run can cancel them.
    /// </summary>
    public void UpdateReminder()
    {
        if(null == Game.Instance)
        {
            return;
        }
        
        Debug.Log("Update Reminders");
        ulong timestamp = Game.Instance.GetAbsoluteMachineTime();

        //cancel any existing notifications
        int lastNotify = PlayerPrefs.GetInt("last_login");
        CancelNotification((ulong)lastNotify);
        CancelNotification(((ulong)lastNotify) + 1);
        CancelNotification(((ulong)lastNotify) + 2);
        
        string msg = "Your Sheep misses you!";
        ScheduleNotification(msg, 1440*60, timestamp, "25_sheepLamb_04");
        ScheduleNotification(msg, 4320*60, timestamp+1, "25_sheepLamb_04");
        ScheduleNotification(msg, 14400*60, timestamp+2, "25_sheepLamb_04");  //1 day, 3 days, 10 days 

        PlayerPrefs.SetInt("last_login", (int) timestamp);
        PlayerPrefs.Save();
    }

    public bool BuyNewFarm(int farmIndex)
    {
        List<Dictionary<string, object>> farms = PlayerInfo.Instance.farms;
        if(farms == null)
        {
            return false;
        }

        // The index is switched before the new farm is created and encoded, so encodeFarmInfo
        // returns the new farm, which then fills that slot. farmIndex must be within the farms
        // list.
        PlayerInfo.Instance.currentFarmIndex = farmIndex;
        Game.Instance.NewFarm(farmIndex);
        Dictionary<string, object> farm = PlayerInfo.Instance.encodeFarmInfo();
        farms[farmIndex] = farm;
        PlayerInfo.Instance.farms = farms;

        // Saves right away so the bought farm persists even if the app closes before the next
        // autosave.
        Instance.SaveGame();

        return true;
    }

    /// <summary>
    /// Switches farms only when the slot exists and holds data, so a null slot left by SaveGame or
    /// LoadFarmData returns false and keeps the current farm.
    /// </summary>
    public bool LoadFarmWithIndex(int farmIndex)
    {
        List<Dictionary<string, object>> farms = PlayerInfo.Instance.farms;
        if(farms == null)
        {
            return false;
        }

        if(farms.Count <= farmIndex)
        {
            return false;
        }

        Dictionary<string, object> farm = farms[farmIndex];
        if(farm == null)
        {
            return false;
        }
        PlayerInfo.Instance.currentFarmIndex = farmIndex;
        PlayerInfo.Instance.parseFarmInfo(farm);
        return true;

    }
    
    /// <summary>
    /// Both choices set s_rated, so the prompt from OnApplicationFocus never appears again.
    /// Confirming also grants 100 cash, opens the store page and logs a "rate" analytics event.
    /// </summary>
    public void RateUs()
    {
        ShowCustomMessage("Please Rate Us 5 Stars and you'll get 100 coins as a thank you!",
            () => {
                PlayerInfo.Instance.AddCash(100);
                PlayerPrefs.SetInt("s_rated", 1);
                PlayerPrefs.Save();
                Application.OpenURL("http://play.google.com/store/apps/details?id=" + Application.bundleIdentifier);
                Amplitude.Instance.logEvent("rate");
            },
            () => {
                PlayerPrefs.SetInt("s_rated", 1);
                PlayerPrefs.Save();
            });
    }
}
