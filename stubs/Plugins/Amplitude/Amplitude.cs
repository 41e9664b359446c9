// Stands in for the Amplitude analytics SDK: nothing is sent anywhere; the user id and the events are recorded (and logged when logging is on).
using System.Collections.Generic;
using UnityEngine;

public class Amplitude
{
	static Amplitude instance;
	public static Amplitude Instance { get { return instance ?? (instance = new Amplitude()); } }

	public bool logging;
	public string userId;
	/// <summary>Every logged event in order: its name and its properties (null when none were given).</summary>
	public readonly List<KeyValuePair<string, Dictionary<string, object>>> events = new List<KeyValuePair<string, Dictionary<string, object>>>();

	public void init(string apiKey)
	{
		Log("init " + apiKey);
	}

	public void setUserId(string userId)
	{
		this.userId = userId;
		Log("setUserId " + userId);
	}

	public void logEvent(string evt) { logEvent(evt, null); }

	public void logEvent(string evt, Dictionary<string, object> properties)
	{
		events.Add(new KeyValuePair<string, Dictionary<string, object>>(evt, properties));
		Log("logEvent " + evt + (properties == null ? "" : " " + Facebook.MiniJSON.Json.Serialize(properties)));
	}

	void Log(string msg)
	{
		if (logging) Debug.Log("Amplitude: " + msg);
	}
}
