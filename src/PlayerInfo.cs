/*
 * Holds the local player's account identity, currencies, level, farm timers and trading-post
 * orders in one instance that survives scene loads. The account id comes from PlayerPrefs, or from
 * a server lookup keyed by a Facebook or Google Play id, and NewPlayer makes and stores a fresh
 * one when there is none. encodeFarmInfo gathers the live farm from Game and Grass into a
 * dictionary, and parseFarmInfo reads one back and rebuilds the scene in a set order. The crystal
 * balance lives in a static cache refreshed through NetworkManager, and orders are dictionaries
 * kept in _orders, pruned when expired and generated from a weighted item list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class PlayerInfo : MonoBehaviour 
{
	public string uid = string.Empty;
	public int level = 1;
	public bool isInitialized = false; // has an account been established?
	public bool isNewPlayer = false;

	/// <summary>
	/// Shared by all instances; GetCrystalCount returns 0 until UpdateCrystalBalance or
	/// UpdateCachedCrystalBalance stores a value.
	/// </summary>
	private static int s_CrystalCountCached;

	public int exp;
	public int fairScore;
	public int cash;
	public int currentFarmIndex = 0;

	public string clanID = string.Empty;
	public string displayName = string.Empty;
	public string email = string.Empty;

	public string fbID = string.Empty;
	public string gameCenterID = string.Empty;
	public string gameCenterAlias = string.Empty;
	public string googlePlayID = string.Empty;
	public int gemsRate = 1;

	public bool hasWolf = false;
	public ulong wolfLastAppearTime = 0;

	public ulong rainLastUsedTime = 0;

	/// <summary>
	/// NewPlayer rolls this between the two constants below, and the farm save stores and restores
	/// it.
	/// </summary>
	public ulong wolfWaitTime = 0; //in seconds
	public const ulong wolfWaitTimeMin = (3*(60*60));
	public const ulong wolfWaitTimeMax = (2*(60*60));

	/// <summary>
	/// Each order is a dictionary with uid, duration, buyer, cash, crystals, exp, startTime and
	/// items, as built by GenerateNewOrder and read by OrderItem.Init.
	/// </summary>
	public List<Dictionary<string, object>> _orders;
	public List<Dictionary<string, object>> farms;

	private static PlayerInfo instance = null;
	public static PlayerInfo Instance
	{
		get { return instance; }
	}

	// Use this for initialization
	void Awake () 
	{
		// The first PlayerInfo to wake becomes the persistent instance; any later copy destroys
		// its own GameObject.
		if (instance == null) 
		{
			DontDestroyOnLoad(gameObject);
			instance = this;
		} 
		else if(instance != this) 
		{
			Destroy(gameObject);   
		}

		Debug.Log ("Initializing Amplitude");
		Amplitude amplitude = Amplitude.Instance;
		amplitude.logging = true;
		amplitude.init("YOUR_AMPLITUDE_API_KEY");
	}

	/// <summary>
	/// Returns a new random GUID string on every call, so it creates ids rather than reading a
	/// stored one.
	/// </summary>
	public static string GetUUDID()
	{
		return Guid.NewGuid().ToString();
	}

	public bool LoadPlayerInfoFromDevice()
	{
		//check debug settings to ignore the actual status of account
		if(DebugSettings.Instance.forceNewGame)
		{
			Debug.Log ("PlayerID not found - new player");
			isNewPlayer = true;
			return false;
		}

		// This is the key NewPlayer writes; PlayerPrefs returns an empty string when the key is
		// absent, which falls through to the new-player path.
		string savedUID = PlayerPrefs.GetString("Sheep_PlayerID");
		if (savedUID != null && savedUID.Length > 0) 
		{
			Debug.Log ("Existing Player " + savedUID);
			uid = savedUID;
			Amplitude.Instance.setUserId (uid);
			isInitialized = true;
			isNewPlayer = false;
			return true;
		}

		Debug.Log ("PlayerID not found - new player");
		isNewPlayer = true;
		return false;
	}

	public void LoadPlayerInfoFromFacebook()
	{
		// The coroutine is started by name, so this string must match the FacebookLogin method.
		StartCoroutine("FacebookLogin");
	}

	public void LoadPlayerFromFacebook(Action<bool> callback)
	{
		// Unlike FacebookLogin this never creates an account: callback gets true only when the
		// server returns at least one account, whose first entry supplies the uid, and false in
		// every other case.
		FacebookHelper.Login(
			(bool success)=>
			{
				if(success && FacebookHelper.fbID.Length > 0)
				{
					Debug.Log ("FacebookLogin: " + FacebookHelper.fbID);

					bool checkAcountCompleted = false;
					// A null lookup (no answer from the server) ends in callback(false), as no account found does.
					NetworkManager.Instance.RequestCheckForExistingAccount(string.Empty, FacebookHelper.fbID, string.Empty, string.Empty, (accounts)=>
					{
						if(accounts != null)
						{
							Debug.Log (accounts.Count);
							checkAcountCompleted = true;

							if(accounts.Count > 0)
							{
								var entry = (Dictionary<string,object>)accounts[0];
								uid = entry["id"].ToString();
								fbID = FacebookHelper.fbID;
								isNewPlayer = false;
								isInitialized = true;
								Amplitude.Instance.setUserId (uid);
								if(callback != null){
									callback(true);
								}
							}
							else
							{
								//No account found
								if(callback != null){
									callback(false);
								}
							}
						}
						else if(callback != null)
						{
							callback(false);
						}
					});
				}
				else
				{
					//No FB Login
					if(callback != null){
						callback(false);
					}
				}
			});
	}

	/// <summary>
	/// Polls once per frame until FacebookHelper reports a login, then holds the coroutine open
	/// until the account lookup answers. An empty result makes a new player through NewPlayer,
	/// which also writes the fresh uid to PlayerPrefs; a null result leaves every field as it was.
	/// </summary>
	IEnumerator FacebookLogin()
	{
		FacebookHelper.Login(null);
		while(!FacebookHelper.loggedIn)
		{
			yield return null;
		}
		
		if(FacebookHelper.fbID.Length > 0)
		{
			Debug.Log ("FacebookLogin: " + FacebookHelper.fbID);
			
			bool checkAcountCompleted = false;
			NetworkManager.Instance.RequestCheckForExistingAccount(string.Empty, FacebookHelper.fbID, string.Empty, string.Empty, (accounts)=>
			{
				if(accounts != null)
				{
					Debug.Log (accounts.Count);
					if(accounts.Count > 0)
					{
						var entry = (Dictionary<string,object>)accounts[0];
						uid = entry["id"].ToString();
						fbID = FacebookHelper.fbID;
						isNewPlayer = false;
						isInitialized = true;
						Amplitude.Instance.setUserId (uid);
					}
					else
					{
						isNewPlayer = true;
						NewPlayer();
						fbID = FacebookHelper.fbID;
						Amplitude.Instance.setUserId (uid);
					}
				}

				// Set for null and non-null results alike, so the wait loop below ends once the
				// server replies in any form.
				checkAcountCompleted = true;
			});
			
			while (!checkAcountCompleted)
			{
				yield return null;
			}
		}
	}

	public void LoadPlayerInfoFromGooglePlay(Action<bool> callback = null)
	{
		// With no Google Play id nothing is requested and callback is never called.
		if(GooglePlayHelper.playerID != null && GooglePlayHelper.playerID.Length > 0)
		{
			Debug.Log ("GooglePlayLogin: " + GooglePlayHelper.playerID);
			NetworkManager.Instance.RequestCheckForExistingAccount(string.Empty, string.Empty, string.Empty, GooglePlayHelper.playerID, (accounts)=>
			{
				if(accounts != null)
				{
					Debug.Log (accounts.Count);
					if(accounts.Count > 0)
					{
						Debug.Log ("Found existing GooglePlay Account");
						var entry = (Dictionary<string,object>)accounts[0];
						uid = entry["id"].ToString();
						googlePlayID = GooglePlayHelper.playerID;
						isNewPlayer = false;
						isInitialized = true;
						Amplitude.Instance.setUserId (uid);
						// The return keeps a found account from also reaching callback(false)
						// below.
						if(callback != null)
						{
							callback(true);
							return;
						}
					}
					else 
					{
						//New Player uses GPG_ID which is set in GooglePlayHelper.Login().
						isInitialized = false;
						googlePlayID = GooglePlayHelper.playerID;
					}
				}

				if(callback != null)
				{
					callback(false);
				}
			});
		}
	}

	public void NewPlayer()
	{		
		// Resets progress to starting values and persists the new uid so LoadPlayerInfoFromDevice
		// finds it on the next launch.
		uid = GetUUDID();
		exp = 0;
		fairScore = 0;
		level = 1;
		cash = 963852741;

		// Random.Range has no ulong overload, so the constants go through the float version and
		// the result is cast back to whole seconds.
		wolfWaitTime = (ulong)UnityEngine.Random.Range (wolfWaitTimeMin, wolfWaitTimeMax);
		hasWolf = false;
		
		PlayerPrefs.SetString("Sheep_PlayerID", uid);
		PlayerPrefs.Save();
		
		Debug.Log ("New Player UID set " + Instance.uid);
		isNewPlayer = true;
		isInitialized = true;

		if (GooglePlayHelper.playerID != null) 
		{
			googlePlayID = GooglePlayHelper.playerID;
		}

		// fbID is copied even when no Facebook login happened, taking whatever FacebookHelper
		// currently holds.
		fbID = FacebookHelper.fbID;

		//analytics
		Amplitude.Instance.logEvent ("Register");
	}

	public void AddExp(int amount)
	{
		// Before an account exists, experience is dropped rather than stored.
		if(!isInitialized)
		{
			return;
		}

		exp += amount;

		//check to increment player level
		int nextLevel = level + 1;
		// At most one level is gained per call, even if exp passes several thresholds, and a
		// negative requirement or reaching GetMaxLevel blocks the rise. For example level 3, exp
		// 90 and amount 20 with 100 required for level 4 give exp 110 and level 4.
		int expRequiredForNextLevel = GameManager.Instance.GetExpRequiredForLevel(nextLevel);
		if(expRequiredForNextLevel >= 0 && exp >= expRequiredForNextLevel)
		{
			if(level < GameManager.Instance.GetMaxLevel())
			{
				level = nextLevel;
				HUD.Instance.ShowLevelUpAlert(0);
			}
		}
	}

	public void AddCash(int amount)
	{
		cash += amount;
		// Clamps at zero, so spending more than is held leaves 0: cash 50 with amount -80 ends at
		// 0.
		cash = Mathf.Max(0, cash);
	}
	
	public static List<object> encodeGrassPatches()
	{
		return Grass.Instance.CreateEncodedGrassPatches();
	}

	public bool ParseGrassPatches(List<object> grassArray, int borderType = 1)
	{
		Debug.Log ("Parsing grass patches");
		// An empty list returns false and leaves the existing grass untouched.
		if(grassArray.Count == 0)
		{
			return false;
		}
		
		Grass.Instance.LoadGrassPatches(grassArray, borderType);
		
		return true;
	}

	public Dictionary<string, object> encodeFarmInfo()
	{
		// These keys match the ones parseFarmInfo reads; objects lacking the expected component
		// are left out of their list rather than encoded as null.
		var farmDict = new Dictionary<string, object> ();
		
		farmDict.Add("owner", uid);
		
		farmDict.Add ("wolflastappeartime", wolfLastAppearTime);
		farmDict.Add ("wolfwaittime", wolfWaitTime);
		farmDict.Add ("rainlastusedtime", rainLastUsedTime);
		
		//encode grass
		var grassArray = encodeGrassPatches ();
		farmDict.Add("grass_patches", grassArray);
		farmDict.Add ("border", Game.Instance.borderType);
		
		//encode buildings/actors
		var buildingsArray = new List<object> ();

		var buildings = Game.Instance.GetBuildings();
		foreach(GameObject building in buildings)
		{
			Building b = building.GetComponent<Building>();
			if(null != b)
			{
				var dict = b.Encode();
				buildingsArray.Add(dict);
			}
		}
		
		//encode decorations
		var decorationsArray = new List<object> ();

		var decorations = Game.Instance.GetDecorations();
		foreach(GameObject decoration in decorations)
		{
			Decoration d = decoration.GetComponent<Decoration>();
			if(null != d)
			{
				var dict = d.Encode();
				decorationsArray.Add(dict);
			}
		}
		
		farmDict.Add ("buildings", buildingsArray);
		farmDict.Add ("decorations", decorationsArray);
		
		//encode items
		List<object> itemsArray = new List<object> ();
		foreach(GameObject item in Game.Instance._items)
		{
			Item i = item.GetComponent<Item>();
			if(null != i)
			{
				var dict = i.Encode();
				itemsArray.Add(dict);
			}
		}
		farmDict.Add ("items", itemsArray);
		
		//encode flock
		List<object> flockArray = new List<object> ();
		foreach(GameObject sheepObj in Game.Instance._flock)
		{
			Sheep s = sheepObj.GetComponent<Sheep>();
			if(null != s)
			{
				var dict = s.Encode();
				flockArray.Add(dict);
			}
		}
		farmDict.Add ("flock", flockArray);
		
		//encode dogs
		List<object> dogsArray = new List<object> ();
		foreach(GameObject dogObj in Game.Instance._dogs)
		{
			Dog d = dogObj.GetComponent<Dog>();
			if(null != d)
			{
				var dict = d.Encode();
				dogsArray.Add(dict);
			}
		}
		farmDict.Add("dogs", dogsArray);
		
		return farmDict;
	}

	public bool parseFarmInfo(Dictionary<string, object> farmData)
	{
		Debug.Log ("Parsing farm info");
		if(farmData == null || farmData.Count == 0)
		{
			return false;
		}

		//parse timers
		wolfLastAppearTime = syUtils.GetAsLong(farmData["wolflastappeartime"]);
		wolfWaitTime = syUtils.GetAsLong(farmData["wolfwaittime"]);
		rainLastUsedTime = 0;
		object t;
		if(farmData.TryGetValue("rainlastusedtime", out t)) 
		{
			rainLastUsedTime = syUtils.GetAsLong(farmData["rainlastusedtime"]);
		}
		
		if(farmData.ContainsKey ("crystal_rate"))
		{
			gemsRate = syUtils.GetAsInt(farmData["crystal_rate"]);
		}
		//else just use the value already set on this device
		
		//border type
		int borderType = 1;
		if(farmData.ContainsKey ("border"))
		{
			borderType = syUtils.GetAsInt(farmData["border"]);
		}
		// The border is set on Game before the grass loads and is also passed to
		// ParseGrassPatches.
		Game.Instance.borderType = borderType;
		
		//parse grass
		object grassResult;
		bool hasGrass = farmData.TryGetValue ("grass_patches", out grassResult);
		if (!hasGrass)
		{
			return false;
		}
			
		List<object> grassArray = (List<object>)grassResult;
		if(grassArray.Count == 0)
		{
			return false;
		}
			
		// Game.Clear runs only after the grass list is known to be present and non-empty, so each
		// earlier false return leaves the current farm in place.
		Game.Instance.Clear ();
		ParseGrassPatches(grassArray, borderType);
			
		//buildings
		if(farmData.ContainsKey ("buildings"))
		{
			var buildings = (List<object>)farmData["buildings"];
			Game.Instance.LoadBuildings(buildings);
		}
			
		//decorations
		if(farmData.ContainsKey ("decorations"))
		{
			var decorations = (List<object>)farmData["decorations"];
			Game.Instance.LoadDecorations(decorations);
		}
			
		//items
		if(farmData.ContainsKey ("items"))
		{
			var items = (List<object>)farmData["items"];
			Game.Instance.LoadItems(items);
		}
		
		//sheep
		if(farmData.ContainsKey ("flock"))
		{
			var flock = (List<object>)farmData["flock"];
			Game.Instance.LoadFlock(flock);
		}
		
		//dogs
		if(farmData.ContainsKey ("dogs"))
		{
			var dogs = (List<object>)farmData["dogs"];
			Game.Instance.LoadDogs(dogs);
		}

		// Quests and orders are loaded only when not visiting, so viewing another farm leaves this
		// player's quests and orders as they were.
		if(!GameManager.Instance.isVisiting)
		{
			//quests
			if(farmData.ContainsKey ("quest_dict"))
			{
				var quests = (Dictionary<string, object>)farmData["quest_dict"];
				QuestManager.Instance.Load(quests);
			}
			
			//orders
			if(farmData.ContainsKey ("orders"))
			{
				var orders = (List<object>)farmData["orders"];
				LoadOrders(orders);
			}
		}

		// UpdateCrystalBalance checks this flag whenever a Game exists, so the balance is not
		// refreshed until a farm has parsed successfully.
		Game.Instance.isInitialized = true;

		return true;
	}
	
	public static int GetCrystalCount()
	{
		if(NetworkManager.SF_DEBUG_UNLIMITED_CRYSTALS)
		{
			return 66666666;
		}

		return s_CrystalCountCached;
	}
	
	public static void UpdateCrystalBalance(Action<int> callback=null)
	{
		// Nothing is requested, and callback never runs, until the player has a uid, is
		// initialized, and the Game, where there is one (the IAPTest screen has none), is initialized.
		if(Instance == null || Instance.uid == null || Instance.uid == string.Empty)
		{
			return;
		}

		if(!PlayerInfo.instance.isInitialized)
		{
			return;
		}
			
		if(Game.Instance != null && !Game.Instance.isInitialized)
		{
			return;
		}

		NetworkManager.UpdateCrystalBalance((balance)=>
		{
			// The cache is written before the caller's callback runs, so GetCrystalCount inside
			// the callback already returns the new balance.
			s_CrystalCountCached = balance;
			if(callback != null)
			{
				callback(balance);
			}
		});
	}

	public static void UpdateCachedCrystalBalance(int balance)
	{
		s_CrystalCountCached = balance;
	}

	public int GemsForTime(int seconds)
	{
		// Whole minutes are divided by gemsRate with integer math and floored at 1: 3600 seconds
		// at rate 4 costs 15, and anything under a minute costs 1.
		int minsToWait = (seconds / 60);
		return Math.Max(1, (minsToWait/gemsRate));
	}

	public List<Dictionary<string, object>> GetCurrentOrders()
	{
		//remove any expired orders
		if(_orders != null)
		{
			// Expired orders are removed in place; i-- keeps the index on the element that slid
			// into the removed slot. An order expires once now reaches startTime plus duration.
			for(int i=0;i<_orders.Count;i++)
			{
				var order = _orders[i];
				ulong startTime = syUtils.GetAsLong(order["startTime"]);
				ulong duration = syUtils.GetAsLong(order["duration"]);
				ulong now = Game.Instance.GetAbsoluteMachineTime();
				if(now >= (startTime+duration))
				{
					_orders.Remove(order);
					i--;
				}
			}
		}
		else
		{
			_orders = new List<Dictionary<string, object>>();
		}

		// The live list is returned, so callers that change it change the stored orders.
		return _orders;
	}

	public void LoadOrders(List<object> ordersList)
	{
		if(_orders != null)
		{
			// Clearing the old list first empties it for anyone still holding the reference from
			// GetCurrentOrders, before a new list replaces it.
			this._orders.Clear();
		}
		this._orders = new List<Dictionary<string, object>>();
		
		// The foreach casts each entry to Dictionary<string, object>, so an entry of any other
		// type throws.
		foreach(Dictionary<string, object> entry in ordersList)
		{
			this._orders.Add(entry);
		}
	}

	public Dictionary<string, object> GetOrderInfoForUID(ulong uid)
	{
		if(_orders == null)
		{
			return null;
		}

		foreach(var entry in _orders)
		{
			// Returns the first order whose uid matches, or null when none does or no list exists.
			if(uid == syUtils.GetAsLong(entry["uid"]))
			{
				return entry;
			}
		}
		
		return null;
	}

	public void RemoveOrder(ulong orderID)
	{
		if(_orders == null)
		{
			return;
		}

		int count = _orders.Count;
		for (int i = 0; i < count; i++) 
		{
			// Only the first matching order is removed.
			if(orderID == syUtils.GetAsLong(_orders[i]["uid"]))
			{
				_orders.RemoveAt(i);
				return;
			}
		}
	}

	public Dictionary<string, object> GenerateNewOrder(TradingPostMenu.OrderType orderType)
	{
		if(_orders == null)
		{
			_orders = new List<Dictionary<string, object>>();
		}

		//items
		var itemsList = new List<object>();
		// Calling GetCurrentOrders here prunes expired orders before the new one is added.
		var currentOrders = PlayerInfo.Instance.GetCurrentOrders ();

		//create randomized list based on the weights of each item
		var availableItems = GameManager.Instance.GetItemsForOrderType(orderType);
		var weightedItems = new List<int>();
		if(availableItems != null && availableItems.Count > 0)
		{
			//apply a weighted sampling of possible items
			for(int i=0;i<availableItems.Count;i++)
			{
				//Note - weights are currently reversed so they have preference to lower level items and lower counts
				for(int w = availableItems.Count - i; w > 0; w--)
				{
					// With n available items, item i is added n - i times, so earlier items are
					// likelier: with 3 items the list is 0,0,0,1,1,2 and item 0 is drawn half the
					// time.
					weightedItems.Add(i);
				}
			}
		}
		else
		{
			//abort early
			return null;
		}
		
		var tradingPostInfo = TownInfo.Instance.GetBuildingInfoForPlotID(6);
		int tradingPostLevel = syUtils.GetAsInt (tradingPostInfo["level"]);
		
		//set the maximums of each product type into a dict
		int maxItemTypes = Mathf.Min(3, tradingPostLevel);
		int numItemTypes = UnityEngine.Random.Range(1, maxItemTypes+1);
		
		int cashAmount = 0;
		
		//generate a list of orders
		List<int> takenItemIDs = new List<int>();
		for(int i=0;i<numItemTypes;i++)
		{
			int numTries = 0;
			var itemFound = false;
			int itemID = 0;
			
			// Up to 10 weighted draws look for an item not already in this order; if all collide,
			// itemID is reset to 0 and this slot adds nothing, so an order can hold fewer item
			// types than were rolled.
			while(numTries < 10 && !itemFound)
			{
				int weightedItemIdx = UnityEngine.Random.Range(0, weightedItems.Count);
				int itemIdx = weightedItems[weightedItemIdx];
				var itemInfo = (Dictionary<string, object>)availableItems[itemIdx];
				
				itemID = syUtils.GetAsInt(itemInfo["id"]);
				
				//check that the itemID hasn't already been used
				if(!takenItemIDs.Contains (itemID))
				{
					itemFound = true;
				}
				else
				{
					itemID = 0;
				}
				numTries++;
			}
			
			if(itemID > 0)
			{
				takenItemIDs.Add (itemID);
				
				//pick a random count based on the item type
				int maxItemCount = 3;
				switch(orderType)
				{
				case TradingPostMenu.OrderType.Order_Clothing:
					maxItemCount = 3;
					break;
				case TradingPostMenu.OrderType.Order_Flowers:
					maxItemCount = 10;
					break;
				case TradingPostMenu.OrderType.Order_Toy:
					maxItemCount = 2;
					break;
				case TradingPostMenu.OrderType.Order_Wool:
					maxItemCount = 10;
					break;
				}
				int itemCount = UnityEngine.Random.Range(1, maxItemCount+1);
				var itemDict = new Dictionary<string, object>();
				itemDict.Add ("id", itemID);
				itemDict.Add ("count", itemCount);
				
				itemsList.Add (itemDict);
				
				var refDict = GameManager.Instance.GetItemDefinition(itemID);
				int valPerUnit = syUtils.GetAsInt( refDict["cash"] );
				GameEntity.ItemCategory itemCategory = (GameEntity.ItemCategory)(syUtils.GetAsInt(refDict["category"]));
				// Resources and supplies are valued by their uses field instead of cash.
				if(itemCategory == GameEntity.ItemCategory.Category_Resource || itemCategory == GameEntity.ItemCategory.Category_Supplies)
				{
					valPerUnit = syUtils.GetAsInt( refDict["uses"] );
				}
				cashAmount += valPerUnit*itemCount;
			}
		}
		
		var rewardData = GameManager.Instance.GetRewardInfoForOrderType(orderType);
		float rewardMult = syUtils.GetAsFloat(rewardData["rewardMult"]);
		int duration = syUtils.GetAsInt(rewardData["duration"]);
		
		// For example, items worth 300 in total, rewardMult 1.5 and a duration of 100 give 450
		// cash, exp max(1, 3) = 3, and an order lasting 3 hours, stored as 10800 seconds.
		int cashReward = (int)(cashAmount * rewardMult);
		int expReward = Math.Max(1, (cashAmount / duration));
		
		int crystalReward = 0;
		int orderDuration = Math.Max(1, (cashAmount / duration))*60*60;
		
		ulong uid = GameManager.GenerateUID();
		// startTime comes from the same clock that GetCurrentOrders and OrderItem.Init compare
		// against for expiry.
		var startTime = Game.Instance.GetAbsoluteMachineTime();
		string buyer = rewardData["name"].ToString();
		
		var orderDict = new Dictionary<string, object> ();
		orderDict.Add("uid", uid);
		orderDict.Add("duration", orderDuration);
		orderDict.Add("buyer", buyer);
		orderDict.Add("cash", cashReward);
		orderDict.Add("crystals", crystalReward);
		orderDict.Add("exp", expReward);
		orderDict.Add("startTime", startTime);
		orderDict.Add("items", itemsList);
		
		_orders.Add (orderDict);

		return orderDict;
	}
}
