// Stands in for the game's AppLovin ads wrapper: a video ad is always ready; showing one logs it and counts it.
using UnityEngine;

public static class AppLovinHelper
{
	static bool initialized;
	/// <summary>How many video ads have been shown.</summary>
	public static int videosShown;

	public static void Init()
	{
		if (initialized) return;
		initialized = true;
		Debug.Log("AppLovin: initialized");
	}

	public static bool IsVideoAdReady() { return true; }

	public static void ShowVideoAd()
	{
		videosShown++;
		Debug.Log("AppLovin: showing video ad");
	}
}
