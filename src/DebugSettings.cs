/*
 * A scene component that exposes debug flags and a game UID through a static Instance.
 */
using UnityEngine;

public class DebugSettings : MonoBehaviour {

	static DebugSettings instance = null;
	public static DebugSettings Instance {	
		get {
			if (null == instance) {
				instance = new DebugSettings();
			}
			return instance;
		}
	}
	
	void Awake() {
		// Overwrites any earlier instance, so the last object to wake is the one Instance returns.
		instance = this;
	}

	public bool forceNewGame;
	
	public bool loadDebugGame;
	public string debugGameUID;
}
