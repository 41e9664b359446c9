using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of BuildMenu. itemID is the item's uid in the item tabs and the building's
/// buildingtypeid in the building tabs (BuildMenu looks it up in the matching table). Buying places
/// a building or decoration (through the HUD), puts food on the field,
/// stores supplies and boosters, or brings a new dog.
/// </summary>
public class ItemCell : MonoBehaviour
{
	public Text nameLabel;
	public Text buttonText;
	public Button buyButton;
	public Image iconImage;
	public GameObject highlightView;
	public GameObject lockView;
	public Text lockText;

	public Sprite cashSprite;
	public Sprite crystalSprite;

	public int itemID;

	GameObject _delegate;
	Dictionary<string, object> _def;
	bool _isItem;
	int _cash;
	int _crystals;
	int _levelRequired;

	public void InitWithItemDef(Dictionary<string, object> itemDef)
	{
		_isItem = true;
		itemID = syUtils.GetAsInt(itemDef["uid"]);
		Init(itemDef, itemDef, syUtils.GetAsInt(itemDef["crystals"]), "Textures/" + System.IO.Path.GetFileNameWithoutExtension(itemDef["iconName"].ToString()));
	}

	/// <summary>
	/// Price and lock are those of the first level when the definition has levels.
	/// </summary>
	public void InitWithBuildingDef(Dictionary<string, object> buildingDef)
	{
		_isItem = false;
		itemID = syUtils.GetAsInt(buildingDef["buildingtypeid"]);
		Dictionary<string, object> price = buildingDef.ContainsKey("levels") ? (Dictionary<string, object>)((List<object>)buildingDef["levels"])[0] : buildingDef;
		Init(buildingDef, price, syUtils.GetAsInt(price["favors"]), "Textures/" + buildingDef["texture"]);
	}

	void Init(Dictionary<string, object> def, Dictionary<string, object> price, int crystals, string iconName)
	{
		_def = def;
		_cash = syUtils.GetAsInt(price["cash"]);
		// A crystal price takes precedence over cash.
		_crystals = crystals;
		_levelRequired = syUtils.GetAsInt(price["level_required"]);

		nameLabel.text = def["name"].ToString();
		buttonText.text = (_crystals > 0 ? _crystals : _cash).ToString();
		buttonText.color = CanAfford() ? Color.white : Color.red;
		buyButton.image.sprite = _crystals > 0 ? crystalSprite : cashSprite;
		iconImage.sprite = Resources.Load(iconName, typeof(Sprite)) as Sprite;

		lockView.SetActive(PlayerInfo.Instance.level < _levelRequired);
		lockText.text = PlayerInfo.Instance.level < _levelRequired ? "Requires level " + _levelRequired : string.Empty;
		Deselect();
	}

	bool CanAfford()
	{
		return _crystals > 0 ? PlayerInfo.GetCrystalCount() >= _crystals : PlayerInfo.Instance.cash >= _cash;
	}

	public void SetDelegate(GameObject obj)
	{
		_delegate = obj;
	}

	public void Highlight()
	{
		AudioManager.GetInstance().PlayConfirmSound();
		highlightView.SetActive(true);
		_delegate.GetComponent<BuildMenu>().HighLight(gameObject);
	}

	public void Deselect()
	{
		highlightView.SetActive(false);
	}

	public void buyButtonTapped()
	{
		AudioManager.GetInstance().PlayConfirmSound();
		if (PlayerInfo.Instance.level < _levelRequired)
		{
			HUD.Instance.DisplayMessage("Requires level " + _levelRequired);
			return;
		}
		if (!CanAfford())
		{
			if (_crystals > 0)
				HUD.Instance.ShowNotEnoughCrystalsAlert(null);
			else
				HUD.Instance.ShowNotEnoughCoinsAlert(null);
			return;
		}

		if (!_isItem)
		{
			// The HUD closes the build menu and charges once the spot is confirmed.
			HUD.Instance.StartPlacement(itemID, _cash, _crystals);
			return;
		}

		int category = syUtils.GetAsInt(_def["category"]);
		int storageType = syUtils.GetAsInt(_def["storage_type"]);
		bool isStored = category != (int)GameEntity.ItemCategory.Category_Food && category != (int)GameEntity.ItemCategory.Category_Dogs;
		if (isStored && Game.Instance.CheckAvailableStorage(storageType) == null)
		{
			ShowNoSpace();
			return;
		}

		if (_crystals > 0)
		{
			NetworkManager.Instance.SpendCrystals(_crystals, Deliver, null);
		}
		else
		{
			PlayerInfo.Instance.AddCash(-_cash);
			Deliver();
		}
	}

	void Deliver()
	{
		int category = syUtils.GetAsInt(_def["category"]);
		AudioManager.GetInstance().PlaySound("11_buyingConfirm");
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_BuyItem, itemID, 1);
		if (category == (int)GameEntity.ItemCategory.Category_Dogs)
		{
			_delegate.GetComponent<BuildMenu>().Dismiss();
			Game.Instance.NewDog(syUtils.GetAsInt(_def["dogType"]));
		}
		else if (category == (int)GameEntity.ItemCategory.Category_Food)
		{
			// The HUD picks up the drag and shows its confirm / cancel panel.
			_delegate.GetComponent<BuildMenu>().Dismiss();
			Item item = new GameObject().AddComponent<Item>();
			item.Init(itemID, syUtils.GetAsInt(_def["uses"]), GameManager.GenerateUID());
			Game.Instance.StartItemPlacement(item);
			Destroy(item.gameObject);
		}
		else if (Item.CreateAndStoreNewItem(itemID))
		{
			HUD.Instance.DisplayMessage(_def["name"] + " is now in your " + StorageName());
		}
		else
		{
			// The storage filled up while a crystal spend was being answered.
			ShowNoSpace();
		}
		GameManager.Instance.SaveGame();
	}

	string StorageName()
	{
		return syUtils.GetAsInt(_def["storage_type"]) == 1 ? "warehouse" : "toolshed";
	}

	void ShowNoSpace()
	{
		HUD.Instance.DisplayMessage("You don't have enough space in your " + StorageName() + " to store this. Build or upgrade a " + StorageName() + " to get more space");
	}
}
