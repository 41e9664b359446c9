// Stands in for the game's in-app billing manager (StoreManager): no store here, so every purchase answers unpaid and nothing is granted.
using System.Collections.Generic;
using UnityEngine;

public class StoreManager
{
	static StoreManager instance;
	public static StoreManager Instance { get { return instance ?? (instance = new StoreManager()); } }

	public void BuyIAP(Dictionary<string, object> iapDef)
	{
		object productId;
		iapDef.TryGetValue("productid", out productId);
		Debug.Log("StoreManager: purchase of " + productId + " not paid; nothing granted");
	}
}
