using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using BestHTTP;

/// <summary>
/// Store screen with three tabs: "gold" trades crystals for cash, "crystals" lists purchasable
/// crystal packs, "other" shows the restore button. _viewingCategory drives which definitions fill
/// the table.
/// </summary>
public class StoreMenu : MonoBehaviour
{
	public Button goldButton = null;
	public Button crystalsButton = null;
	public Button otherButton = null;
	public Text descriptionLabel = null;
	public GameObject scrollView = null;
	public Button restoreButton = null;
	public Image offerIcon = null;
	public Text offerText = null;
	public Sprite goldenSheepSprite = null;
	public Sprite limitedSprite = null;

	private Button _selectedTab = null;

	public GameObject itemCellPrefab = null;

	private GameObject _highlighted = null;
	private List<GameObject> itemsList = null;
	private string _viewingCategory = string.Empty;

	private void Awake ()
	{
		itemsList = new List<GameObject> ();
		// Restore only applies to the "other" tab, so it starts hidden until that tab is chosen.
		restoreButton.gameObject.SetActive (false);
	}

	public void Show (string type)
	{
		Debug.Log ("Show StoreMenu");
		AppLovinHelper.Init ();

		gameObject.SetActive (true);
		// Refreshes the balance before the table is built so affordability checks in BuyItem see a
		// current count.
		PlayerInfo.UpdateCrystalBalance (null);
		TabPressed (type);

		// Update the offer icon and text
		if (GameManager.Instance.offerID == 1)
		{
			// We have a current offer, update the text and icon
			offerIcon.sprite = limitedSprite;
			descriptionLabel.text = GameManager.Instance.offerDesciption;
			// The timestamp is used directly as a seconds count, so it must already hold the
			// remaining seconds, not an absolute time.
			int secsTillOffer = (int)GameManager.Instance.offerEndTimestamp;
			string timeString = syUtils.FormatSecondsToTimeString (secsTillOffer);
			offerText.text = "Offer ends in " + timeString;
		}
		else
		{
			// Always offering the golden sheep offer
			offerIcon.sprite = goldenSheepSprite;
			offerText.text = "Free Golden Sheep with 8888 crystal purchase!";
			// A non-empty server description replaces the default golden sheep text.
			if (GameManager.Instance.offerDesciption.Length > 0)
			{
				offerText.text = GameManager.Instance.offerDesciption;
			}
		}
	}

	public void Dismiss ()
	{
		// Clearing the category forces the next Show to rebuild the table even if the same tab is
		// opened again.
		_viewingCategory = string.Empty;
		gameObject.SetActive (false);
	}

	public void TabPressed (string type)
	{
		switch (type)
		{
		case "gold":
			animateTab (goldButton);
			restoreButton.gameObject.SetActive (false);
			descriptionLabel.text = "Exchange Crystals for Gold";
			break;
		case "crystals":
			animateTab (crystalsButton);
			restoreButton.gameObject.SetActive (false);
			descriptionLabel.text = "Purchase Crystals";
			break;
		case "other":
			animateTab (otherButton);
			restoreButton.gameObject.SetActive (true);
			descriptionLabel.text = "If you have previously purchased these items you can use the Restore button to unlock them again.";
			break;
		default:
			break;
		}

		// The table is rebuilt only when the tab changes; pressing the current tab again keeps the
		// existing cells and selection.
		if (type != _viewingCategory)
		{
			_viewingCategory = type;
			UpdateTable ();
		}
	}

	public void animateTab (Button tab)
	{
		_selectedTab = tab;
	}

	public void HighLight (GameObject item)
	{
		AudioManager.GetInstance ().PlaySound ("02_ui_confirm_01");

		// Only one cell stays selected; reselecting the same cell does not deselect it.
		if (_highlighted != null && _highlighted != item)
		{
			_highlighted.GetComponent<StoreItemCell> ().Deselect ();
		}
		_highlighted = item;

		StoreItemCell cell = item.GetComponent<StoreItemCell> ();

		// Get the description from the definitions
		if (_viewingCategory == "gold")
		{
			Dictionary<string, object> def = GameManager.Instance.GetStoreDefinition (cell.itemID);
			if (def != null)
			{
				string desc = def ["description"].ToString ();
				if (desc != null && desc.Length > 0)
				{
					descriptionLabel.text = desc;
				}
			}
		}

		// Get the description from the definitions
		else if (_viewingCategory == "crystals")
		{
			List<object> defs = GameManager.Instance.GetIAPDefinitions ();
			foreach (Dictionary<string, object> def in defs)
			{
				int num_crystals = syUtils.GetAsInt (def ["amount"]);
				// Crystal packs are matched by their crystal amount, so itemID for IAP cells is
				// the amount, and two packs with the same amount would resolve to the first one.
				if (num_crystals == cell.itemID)
				{
					string desc = def ["desc"].ToString ();
					desc += " - Gives you " + num_crystals.ToString () + " crystals.";
					descriptionLabel.text = desc;
					break;
				}
			}
		}
	}

	public void UpdateTable ()
	{
		for (int i = 0; i < itemsList.Count; i++)
		{
			// Cells are destroyed and the list cleared on every rebuild; the highlighted reference
			// is not reset here.
			Destroy (itemsList [i].gameObject);
		}
		itemsList.Clear ();

		// Get the definitions
		List<object> defs = new List<object> ();
		// "other" and an unknown category leave defs empty, producing an empty table.
		if (_viewingCategory == "gold")
		{
			defs = GameManager.Instance.GetStoreDefinitions ();
		}
		else if (_viewingCategory == "crystals")
		{
			defs = GameManager.Instance.GetIAPDefinitions ();
		}

		// Add a special item and the top of the crystals tab for watching a video to learn more about the game
		if (_viewingCategory == "crystals")
		{
			Debug.Log ("Show Video: " + GameManager.Instance.showVideos + " IsVideoAdReady: " + AppLovinHelper.IsVideoAdReady ());
			// The video cell is added only when videos are enabled and an ad is already loaded, so
			// it always sits first in the list.
			if (GameManager.Instance.showVideos && AppLovinHelper.IsVideoAdReady ())
			{
				// Create an item for the top of the list
				GameObject go = Instantiate (itemCellPrefab);
				go.transform.SetParent (scrollView.transform);
				go.transform.localScale = Vector3.one;
				go.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
				go.GetComponent<StoreItemCell> ().InitWithVideoAdItem ();
				go.GetComponent<StoreItemCell> ().SetDelegate (gameObject);
				itemsList.Add (go);
			}
		}
		for (int i = 0; i < defs.Count; i++)
		{
			Dictionary<string, object> def = (Dictionary<string, object>)defs [i];

			// Make sure this cell is active
			bool isActive = syUtils.GetAsBool (def ["active"]);
			// Definitions whose "active" flag is false produce no cell.
			if (isActive)
			{
				GameObject go = Instantiate (itemCellPrefab);
				go.transform.SetParent (scrollView.transform);
				go.transform.localScale = Vector3.one;
				go.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
				itemsList.Add (go);

				if (_viewingCategory == "gold")
				{
					go.GetComponent<StoreItemCell> ().InitWithStoreItemDef (def);
				}
				else if (_viewingCategory == "crystals")
				{
					go.GetComponent<StoreItemCell> ().InitWithIAPItemDef (def);
				}
				go.GetComponent<StoreItemCell> ().SetDelegate (gameObject);
			}
		}
	}

	public void BuyItem (StoreItemCell item)
	{

		// Gold tab, exchanging crystals
		if (_viewingCategory == "gold")
		{
			Dictionary<string, object> def = GameManager.Instance.GetStoreDefinition (item.itemID);

			int cashAmt = syUtils.GetAsInt (def ["cash_amount"]);
			int crystalCost = syUtils.GetAsInt (def ["crystal_cost"]);
			string name = def ["name"].ToString ();

			// See if we can afford the cost
			if (crystalCost > PlayerInfo.GetCrystalCount ())
			{
				// Need more crystals to buy this
				GameManager.ShowCustomMessage ("You don't have enough crystals to buy this, would you like to buy more crystals?",
                    delegate() {
                        // Take them to the crystal tab
                        TabPressed("crystals");
                    },

				    delegate() {
						
					});
				return;
			}

			// Remove the crystals from the server
			NetworkManager.Instance.SpendCrystals (crystalCost,
				delegate() {
					
					// Add the cash to the users account
					PlayerInfo.Instance.AddCash (cashAmt);
					AudioManager.GetInstance ().PlaySound ("11_buyingConfirm");
					GameManager.ShowCustomMessage ("Thank you! " + name + " has been purchased successfully");
					GameManager.Instance.SaveGame ();

					// Send analytics data
					Dictionary<String, object> evtData = new Dictionary<String, object> {
						{ "type", "gold" },
						{ "quantity", crystalCost }
					};
					Amplitude.Instance.logEvent ("spend_crystals", evtData);
				},
			null);
		}

		// Crystals tab
		else if (_viewingCategory == "crystals")
		{
			// 200 is the itemID given to the video ad cell, so a crystal pack whose amount is 200
			// would be treated as the video item.
			if (item.itemID == 200)
			{
				// They are trying to buy the special watch a video item
				Amplitude.Instance.logEvent ("video_4_crystals");
				AppLovinHelper.ShowVideoAd ();
			}
			else
			{
				List<object> defs = GameManager.Instance.GetIAPDefinitions ();
				foreach (Dictionary<string, object> def in defs)
				{
					// See if this is the one we want to buy
					int num_crystals = syUtils.GetAsInt (def ["amount"]);
					// Every definition with a matching amount triggers a purchase.
					if (num_crystals == item.itemID)
					{
						StoreManager.Instance.BuyIAP (def);
					}
				}
			}
		}
	}
		

}
