/*
 * Debug screen for in-app purchases: Start signs in with the debug UID from DebugSettings and
 * requests the crystal balance, Update redraws that balance every frame, and UI buttons call
 * FBLogin and Buy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IAPTest : MonoBehaviour {
	public Text accountLabel;
	public Text crystalsLabel;

	void Start () {
		PlayerInfo.Instance.uid = DebugSettings.Instance.debugGameUID;
		PlayerInfo.Instance.isInitialized = true;
		PlayerInfo.UpdateCrystalBalance(null);
		accountLabel.text = "UID: " + DebugSettings.Instance.debugGameUID;
	}

	void Update () {
		crystalsLabel.text = "Crystals: " + PlayerInfo.GetCrystalCount().ToString();
	}

	public void FBLogin() {
		FacebookHelper.Login(null);
	}

	public void Buy( int index ) {
		List<object> iap_list = GameManager.Instance.GetIAPDefinitions();
		if ( iap_list == null || iap_list.Count == 0 ) {
			Debug.Log("IAPs not loaded");
			return;
		}

		// index is a position in the IAP definition list; an index past its end throws before any
		// purchase starts.
		Dictionary<string, object> iap_dict = (Dictionary<string, object>)iap_list[index];
		FacebookHelper.BuyIAP(iap_dict);
	}
}
