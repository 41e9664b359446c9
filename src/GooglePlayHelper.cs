/*
 * Wraps Google Play Games behind static members that go through Unity's Social API. Init
 * configures and activates the platform and sets isInitialized, which every other entry point
 * checks first. Login authenticates asynchronously, then records the player id and the isLoggedIn
 * flag that nickname reads. LoadFriends caches the platform's friend list, and UpdateAchievement
 * turns quest numbers into achievement ids reported as complete.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GooglePlayHelper : MonoBehaviour {
	/// <summary>
	/// Set only inside Login's callback, so it stays false until authentication has finished.
	/// </summary>
	public static  bool isLoggedIn;
	public static  bool isInitialized;
	public static string playerID = null;
	public static IUserProfile[] friendsList;
	public static void Init() {
		Debug.Log ("Initializing google play");
		// The configuration is installed before Activate makes Play Games the active Social
		// platform.
		GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().RequireGooglePlus().Build();
		GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		// Activate the Google Play Games platform
		GooglePlayGames.PlayGamesPlatform.Activate();
		isInitialized = true;
	}

	public static string nickname
	{
		get
		{ 
			if(isLoggedIn)
				return GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName();
			else
				return string.Empty;
		}
		
	}
	
	public static void Login(System.Action<bool> callback= null)
	{
		// Login, LoadFriends, UpdateAchievement and the Show...UI calls each initialize lazily, so
		// any of them may be called first.
		if(!isInitialized)
			Init();
		// The result arrives later through this callback, so isLoggedIn may still be false right
		// after Login returns.
		Social.localUser.Authenticate((bool success) => {
						

			if(success)
			{
				playerID = GooglePlayGames.PlayGamesPlatform.Instance.localUser.id;
				
				// Copies the id into the shared PlayerInfo instance as well.
				PlayerInfo.Instance.googlePlayID = playerID;

                isLoggedIn = true;
                    Debug.Log ("Google Play logged in: " + playerID);		
            } else{
                isLoggedIn = false;
                Debug.Log ("Google Play login failed");
            }
			// Runs after the state fields are updated and gets the same success flag.
			if(callback != null)
				callback (success);
			
		});
	}

	public static void LoadFriends(System.Action<bool> callback = null)
	{
		if(!isInitialized)
			Init();
		Social.localUser.LoadFriends((bool ok)=> {
			
			Debug.Log ("Friends loaded OK: " + ok);
			
			// friendsList is set only when the platform has a friends list; the callback runs
			// either way.
			if (Social.localUser.friends != null)
			{
				
				friendsList = Social.localUser.friends;
				
				foreach (IUserProfile friend in Social.localUser.friends)
				{
					
					Debug.Log (friend.userName + " is a friend");
					
				}
			}
			if(callback != null)
				callback(ok);
		});
	}

	public static void ShowAchievementsUI()
	{
		Debug.Log ("Show Achievements UI");
		if(!isInitialized)
			Init();
		Social.ShowAchievementsUI();
	}

	public static void ShowLeaderboardUI()
	{
		Debug.Log ("Show Leaderboard UI");
		if(!isInitialized)
			Init();
		Social.ShowLeaderboardUI();
	}

	public static void UpdateAchievement(int questID)
	{
		if(!isInitialized)
			Init();
		string achievementID = string.Empty;

		// Unlisted quest ids leave achievementID empty, so nothing is reported. Quests 21 and 53
		// share one achievement.
		switch (questID) {
		case 2:	achievementID = "ACHIEVEMENT_ID_QUEST_2";	break;
		case 15:	achievementID = "ACHIEVEMENT_ID_QUEST_15";break;
		case 33:	achievementID = "ACHIEVEMENT_ID_QUEST_33";	break;
		case 26:	achievementID = "ACHIEVEMENT_ID_QUEST_26";	break;
		case 21:		
		case 53:	achievementID = "ACHIEVEMENT_ID_QUEST_21_53";	break;
		}
		if(achievementID.Length>0)
			Social.ReportProgress(achievementID, 100.0f, (bool success) => {
				Debug.Log ("Google Play Achievement Completed: " + achievementID);
			});
	}

}
