/*
 * Shows a store panel of sheep offers and carries out their purchase. Show and TabPressed rebuild
 * the list through UpdateTable, which creates one StoreItemCell per active offer from
 * GameManager's buy-sheep definitions and keeps them in itemsList so the next rebuild can destroy
 * them. HighLight fills the description label for the selected cell. BuyItem checks the offer's
 * price, charges crystals (favors) or cash, adds the sheep, saves, closes the panel and rebuilds
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class BuySheepMenu : MonoBehaviour 
{
	/// <summary>
	/// When true, BuyItem skips both balance checks, but the crystal or cash charge is still made.
	/// </summary>
	private static bool SF_DEBUG_UNLIMITED_SHEEP = false;

	public Button commonButton;
	public Button limitedButton;
	public Text descriptionLabel;

	public GameObject scrollView;

	/// <summary>
	/// Only "limited" changes filtering in UpdateTable; any other value, including "common", lists
	/// every active offer, limited ones too.
	/// </summary>
	public string _viewingCategory = "common";
	Button _selectedTab;

	public GameObject buySheepPrefab;


	GameObject _highlighted;

	public AudioSource confirmSound;

	/// <summary>
	/// Cells created by UpdateTable, kept so the next rebuild destroys them before adding new ones.
	/// </summary>
	List<GameObject> itemsList;

	void Awake()
	{		
		itemsList = new List<GameObject>();

		descriptionLabel.text = "Acquire more sheep";

		_selectedTab = commonButton;
	}

	public void Show() 
	{
		this.gameObject.SetActive(true);
		UpdateTable();
	}

	public void Dismiss () 
	{
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// An unrecognised type still becomes the viewing category and triggers a rebuild, which then
	/// lists all active offers.
	/// </summary>
	public void TabPressed(string type)
	{
		switch(type)
		{
		case "common":
			animateTab(commonButton);
			break;
		case "limited":
			animateTab(limitedButton);
			break;
		default:
			break;
		}

		// Pressing the tab already being viewed does not rebuild the list.
		if(type != _viewingCategory)
		{
			_viewingCategory = type;
			UpdateTable();
		}
	}

	public void animateTab(Button tab)
	{
		if(tab != _selectedTab)
		{
		}
		_selectedTab = tab;
	}

	public void HighLight(GameObject item)
	{
		// Only the previously highlighted cell is told to deselect; pressing the same cell again
		// leaves it selected.
		if(_highlighted != null && _highlighted != item)
		{
			_highlighted.GetComponent<StoreItemCell>().Deselect();
		}

		_highlighted = item;

		//get itemID and set description
		StoreItemCell itemCell = item.GetComponent<StoreItemCell>();
		var def = GameManager.Instance.GetBuySheepDefinition(itemCell.itemID);
		if(def != null)
		{
			// An empty desc clears the label, so the sheep type's description appended below
			// does not follow another offer's text.
			string desc = def["desc"].ToString();
			if(desc != null && desc.Length > 0)
			{
				descriptionLabel.text = desc;
			}
			else
			{
				descriptionLabel.text = string.Empty;
			}

			// Example: desc "Rare wool" with a sheep type description "Fluffy" gives "Rare wool -
			// Fluffy"; an empty desc gives " - Fluffy".
			int sheepTypeID = syUtils.GetAsInt(def["sheepType"]);
			SheepTypeDefinition sheepType = GameManager.Instance.GetSheepDefinition(sheepTypeID);

			descriptionLabel.text += " - " + sheepType.description;
		}

	}
	
	public void UpdateTable()
	{
		//remove all existing items
		for(int i = 0; i < itemsList.Count; i++)
		{
			Destroy(itemsList[i].gameObject);
		}
		itemsList.Clear();

		List<object> itemList = GameManager.Instance.GetBuySheepDefinitions();
		for(int i = 0; i < itemList.Count; i++)
		{
			// Each definition must be a Dictionary<string, object>; any other type throws
			// InvalidCastException here.
			var itemDef = (Dictionary<string, object>)itemList[i];

			bool shouldShow = true;
			object active;
			// An offer without an "active" key is shown; with the key, only a value of 1 shows it,
			// so active 0 hides the offer.
			if(itemDef.TryGetValue("active", out active) )
			{
				shouldShow = (syUtils.GetAsInt(itemDef["active"]) == 1);
			}


			//limited
			bool isLimited = false;
			// The active out variable is reused here to hold the "limited" value.
			if(itemDef.TryGetValue("limited", out active))
			{
				if(syUtils.GetAsInt(active) == 1)
				{
					isLimited = true;	
				}
			}

			
			//skip common items if viewing limited
			if(_viewingCategory == "limited" && !isLimited)
			{
				continue;
			}
			

			if(shouldShow)
			{
				GameObject item = Instantiate(buySheepPrefab);			
				// After reparenting, scale is reset to one and sizeDelta cleared, so the cell's
				// size comes from its anchors inside scrollView.
				item.transform.SetParent(scrollView.transform);
				item.transform.localScale = Vector3.one;
				item.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
				itemsList.Add(item);

				item.GetComponent<StoreItemCell>().InitWithItemDef(itemDef);
				// The cell receives this menu's GameObject as its delegate.
				item.GetComponent<StoreItemCell>().SetDelegate(this.gameObject);					
			}
		}
	}

	public void BuyItem(StoreItemCell itemCell)
	{
		int itemID = itemCell.itemID;

		var def = GameManager.Instance.GetBuySheepDefinition(itemID);
		if(def == null)
		{
			Debug.Log("ERROR: buysheep definition not found");
			return;
		}

		int sheepTypeID = syUtils.GetAsInt(def["sheepType"]);

		int genderInt = syUtils.GetAsInt(def["gender"]);
		SheepGender gender = SheepGender.Gender_None;
		// gender 1 maps to female, 2 to male, and any other value to Gender_None.
		if(genderInt == 1)
		{ gender = SheepGender.Gender_Female; }
		else if(genderInt == 2) 
		{ gender = SheepGender.Gender_Male; }

		int cash = syUtils.GetAsInt(def["cash"]);
		int favors = syUtils.GetAsInt(def["favors"]);

		int currentPrice = cash;

		// Favors take precedence: an offer with favors 5 and cash 300 costs only 5 crystals. If
		// both are 0 or less, neither branch below runs and nothing is bought.
		if(favors > 0)
		{
			if(SF_DEBUG_UNLIMITED_SHEEP || PlayerInfo.GetCrystalCount() >= favors)
			{
				//do purchase..
			}
			else 
			{
				HUD.Instance.ShowNotEnoughCrystalsAlert(null);
				return;				
			}
		}
		else if(cash > 0)
		{
			if(SF_DEBUG_UNLIMITED_SHEEP || PlayerInfo.Instance.cash >= currentPrice)
			{
				//do purchase..
			}
			else 
			{
				HUD.Instance.ShowNotEnoughCoinsAlert(null);
				return;
			}
		}

		//purchase!
		if(favors > 0)
		{
			// On the crystal path the sheep, quest progress, save and message all happen only in
			// the success callback of SpendCrystals; no failure callback is passed.
			NetworkManager.Instance.SpendCrystals(favors,()=>
			{	
				//done
				AudioManager.GetInstance().PlaySound("11_buyingConfirm");

				// add sheep
				Game.Instance.NewSheep(sheepTypeID, gender);

				QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_BuySheep, 1, 1);

				// Dismiss runs before UpdateTable, so the list is rebuilt while the panel is
				// hidden; Show rebuilds it again when reopened.
				Dismiss();

				GameManager.Instance.SaveGame();

				GameManager.ShowCustomMessage("Well done! You've added a sheep to your flock!", null, null);

				//track purchase
				var data = new Dictionary<string, object>()
				{
					{"type", "sheep"},
					{"typeid", sheepTypeID},
				};
				Amplitude.Instance.logEvent("spend_crystals", data);

				UpdateTable();
			}, null);
		}
		else if(cash > 0)
		{
			// The cash path runs synchronously: the price is deducted first, then the same steps
			// as the crystal path follow, logged as "spend_gold" instead of "spend_crystals".
			PlayerInfo.Instance.AddCash(-currentPrice);

			//done
			AudioManager.GetInstance().PlaySound("11_buyingConfirm");

			// add sheep
			Game.Instance.NewSheep(sheepTypeID, gender);

			QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_BuySheep, 1, 1);

			Dismiss();

			GameManager.Instance.SaveGame();

			//track purchase
			var data = new Dictionary<string, object>()
			{
				{"type", "sheep"},
				{"typeid", sheepTypeID},
			};
			Amplitude.Instance.logEvent("spend_gold", data);

			GameManager.ShowCustomMessage("Well done! You've added a sheep to your flock!", null, null);

			UpdateTable();
		}
	}	
}
