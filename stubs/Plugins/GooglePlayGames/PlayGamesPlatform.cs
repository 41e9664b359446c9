// Stands in for the Google Play Games plugin (GooglePlayGames): the signed-in player and friends come from the settings GOOGLE_PLAY_USER ("id:name") and GOOGLE_PLAY_FRIENDS ("id:name,id:name"); achievement progress is recorded; the achievements and leaderboard views are logged, refused while not signed in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder RequireGooglePlus() { return this; }
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;

	public class PlayGamesPlatform : ISocialPlatform
	{
		public static PlayGamesPlatform Instance { get; private set; }
		public static bool DebugLogEnabled { get; set; }

		/// <summary>Achievement progress reported, in order: (achievement id, progress in percent).</summary>
		public readonly List<KeyValuePair<string, double>> reportedProgress = new List<KeyValuePair<string, double>>();
		readonly LocalUser user = new LocalUser();
		public ILocalUser localUser { get { return user; } }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			Instance = new PlayGamesPlatform();
		}

		/// <summary>Makes this platform the one behind UnityEngine.Social.</summary>
		public static PlayGamesPlatform Activate()
		{
			if (Instance == null) Instance = new PlayGamesPlatform();
			Social.Active = Instance;
			Log("activated");
			return Instance;
		}

		public string GetUserDisplayName() { return user.authenticated ? user.userName : string.Empty; }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = user.authenticated;
			if (ok) reportedProgress.Add(new KeyValuePair<string, double>(achievementID, progress));
			Log("ReportProgress " + achievementID + " " + progress + (ok ? "" : " refused: not signed in"));
			if (callback != null) callback(ok);
		}

		public void ShowAchievementsUI() { Debug.Log("Google Play: achievements UI" + (user.authenticated ? "" : " refused: not signed in")); }
		public void ShowLeaderboardUI() { Debug.Log("Google Play: leaderboard UI" + (user.authenticated ? "" : " refused: not signed in")); }

		static void Log(string msg) { if (DebugLogEnabled) Debug.Log("Google Play: " + msg); }

		/// <summary>"id:name" to a profile; null when empty or without an id.</summary>
		static Profile Parse(string entry)
		{
			if (string.IsNullOrWhiteSpace(entry)) return null;
			int colon = entry.IndexOf(':');
			string id = (colon < 0 ? entry : entry.Substring(0, colon)).Trim();
			return id.Length == 0 ? null : new Profile(id, colon < 0 ? id : entry.Substring(colon + 1).Trim());
		}

		class Profile : IUserProfile
		{
			public Profile(string id, string userName) { this.id = id; this.userName = userName; }
			public string id { get; protected set; }
			public string userName { get; protected set; }
			public Texture2D image { get; } = new Texture2D(0, 0);	// no picture: the settings give none
		}

		class LocalUser : Profile, ILocalUser
		{
			public LocalUser() : base(string.Empty, string.Empty) { }
			public bool authenticated { get; private set; }
			public IUserProfile[] friends { get; private set; } = new IUserProfile[0];

			/// <summary>Signs in as GOOGLE_PLAY_USER; without it authentication fails.</summary>
			public void Authenticate(Action<bool> callback)
			{
				Profile me = Parse(Environment.GetEnvironmentVariable("GOOGLE_PLAY_USER"));
				authenticated = me != null;
				id = authenticated ? me.id : string.Empty;
				userName = authenticated ? me.userName : string.Empty;
				Debug.Log(authenticated ? "Google Play: signed in as " + id + " (" + userName + ")" : "Google Play: sign-in failed (GOOGLE_PLAY_USER not set)");
				if (callback != null) callback(authenticated);
			}

			/// <summary>Friends from GOOGLE_PLAY_FRIENDS; fails while not signed in.</summary>
			public void LoadFriends(Action<bool> callback)
			{
				var list = new List<IUserProfile>();
				if (authenticated)
					foreach (string entry in (Environment.GetEnvironmentVariable("GOOGLE_PLAY_FRIENDS") ?? "").Split(','))
					{
						Profile friend = Parse(entry);
						if (friend != null) list.Add(friend);
					}
				friends = list.ToArray();
				if (callback != null) callback(authenticated);
			}
		}
	}
}
