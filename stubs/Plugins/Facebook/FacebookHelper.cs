// Stands in for the game's Facebook SDK wrapper (FacebookHelper): the signed-in user and friends come from the settings FACEBOOK_USER ("id:name") and FACEBOOK_FRIENDS ("id:name,id:name"); purchases answer unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FacebookHelper
{
	public delegate void FBLoginEvent();
	public static event FBLoginEvent OnFBLogin;
	public static event FBLoginEvent OnFBLoginFail;

	public static bool loggedIn;
	public static string fbID = string.Empty;
	/// <summary>Friends as the Graph API gives them: {id, name, picture:{data:{url}}}; null until the first login.</summary>
	public static List<object> friendsList;

	/// <summary>Signs in as FACEBOOK_USER; without it the login fails as a cancelled one does.</summary>
	public static void Login(Action<bool> callback = null)
	{
		string[] user = Split(Environment.GetEnvironmentVariable("FACEBOOK_USER"));
		loggedIn = user != null;
		fbID = loggedIn ? user[0] : string.Empty;
		friendsList = new List<object>();
		if (loggedIn)
		{
			foreach (string entry in (Environment.GetEnvironmentVariable("FACEBOOK_FRIENDS") ?? "").Split(','))
			{
				string[] friend = Split(entry);
				if (friend != null)
					friendsList.Add(new Dictionary<string, object> {
						{ "id", friend[0] }, { "name", friend[1] },
						{ "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", string.Empty } } } } } });
			}
			Debug.Log("Facebook: logged in as " + fbID + " (" + user[1] + "), " + friendsList.Count + " friends");
			if (OnFBLogin != null) OnFBLogin();
		}
		else
		{
			Debug.Log("Facebook: login cancelled (FACEBOOK_USER not set)");
			if (OnFBLoginFail != null) OnFBLoginFail();
		}
		if (callback != null) callback(loggedIn);
	}

	/// <summary>"id:name" to {id, name}; null when empty or without an id.</summary>
	static string[] Split(string entry)
	{
		if (string.IsNullOrWhiteSpace(entry)) return null;
		int colon = entry.IndexOf(':');
		string id = (colon < 0 ? entry : entry.Substring(0, colon)).Trim();
		return id.Length == 0 ? null : new[] { id, colon < 0 ? id : entry.Substring(colon + 1).Trim() };
	}

	public static Dictionary<string, object> FindFriendWithID(string id)
	{
		if (friendsList != null)
			foreach (Dictionary<string, object> friend in friendsList)
				if (friend["id"].ToString() == id) return friend;
		return null;
	}

	/// <summary>Facebook payments are not here: the purchase answers unpaid and nothing is granted.</summary>
	public static void BuyIAP(Dictionary<string, object> iapDef)
	{
		object productId;
		iapDef.TryGetValue("productid", out productId);
		Debug.Log("Facebook: purchase of " + productId + " not paid; nothing granted");
	}
}
