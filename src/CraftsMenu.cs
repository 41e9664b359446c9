/*
 * Shows the craft house's table and runs its buy and craft actions. FillTable adds one
 * StoreItemCell for each material definition and one CraftItem for each craft that GameManager
 * returns for the level above the current one. Taps on either kind of cell come back to Highlight,
 * which moves the highlight, shows the text for that cell, and stores the chosen craft's uid in
 * _selectedCraft. BuyItem pays for a material and stores it in the warehouse, while
 * CraftButtonTapped turns the stored materials into the product and starts the cooldown. FillTable
 * resets _selectedCraft to 0, so a craft must be tapped again after the table is refilled.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Craft house (town plot 2): buys materials into the warehouse and crafts goods from them; each
/// craft starts the craft house's cooldown. Materials and crafts unlock with the craft house's level.
/// </summary>
public class CraftsMenu : TownPlotMenu
{
	public GameObject materialCellPrefab;
	public GameObject craftItemPrefab;

	/// <summary>
	/// Uid of the highlighted craft. Zero means no craft is chosen, and CraftButtonTapped then does
	/// nothing.
	/// </summary>
	int _selectedCraft;

	protected override int PlotID { get { return 2; } }

	protected override long CooldownLeft()
	{
		return SecondsLeft(TownInfo.Instance.craftLastUsedTime, TownInfo.Instance.craftWaitTime);
	}

	protected override void FillTable()
	{
		_selectedCraft = 0;
		foreach (Dictionary<string, object> def in GameManager.Instance.GetItemDefinitions())
		{
			// Definitions of any other category get no cell.
			if (syUtils.GetAsInt(def["category"]) != (int)GameEntity.ItemCategory.Category_Materials)
				continue;
			StoreItemCell cell = AddCell(materialCellPrefab).GetComponent<StoreItemCell>();
			cell.InitWithMaterialItem(def, level);
			cell.SetDelegate(gameObject);
		}

		// The next level's crafts are shown locked.
		foreach (Dictionary<string, object> craft in GameManager.Instance.GetCraftsForLevel(level + 1))
		{
			Dictionary<string, object> product = GameManager.Instance.GetItemDefinition(syUtils.GetAsInt(craft["itemID"]));
			CraftItem cell = AddCell(craftItemPrefab).GetComponent<CraftItem>();
			cell.itemID = syUtils.GetAsInt(craft["uid"]);
			cell._delegate = gameObject;
			cell.nameLabel.text = product["name"].ToString();
			cell.icon.sprite = Resources.Load("Textures/" + System.IO.Path.GetFileNameWithoutExtension(product["iconName"].ToString()), typeof(Sprite)) as Sprite;
			// The lock shows only when the craft's level is above the house's level. At level 2, a
			// craft of level 3 is locked and a craft of level 2 is open.
			cell.lockView.SetActive(syUtils.GetAsInt(craft["level"]) > level);
			cell.Deselect();
		}
	}

	public void Highlight(GameObject item)
	{
		// The table holds both kinds of cell, so the previous highlight is deselected through
		// whichever component it carries.
		if (_highlighted != null && _highlighted != item)
		{
			if (_highlighted.GetComponent<CraftItem>() != null)
				_highlighted.GetComponent<CraftItem>().Deselect();
			else
				_highlighted.GetComponent<StoreItemCell>().Deselect();
		}
		_highlighted = item;

		CraftItem craftItem = item.GetComponent<CraftItem>();
		if (craftItem == null)
		{
			descriptionLabel.text = GameManager.Instance.GetItemDefinition(item.GetComponent<StoreItemCell>().itemID)["description"].ToString();
			return;
		}
		_selectedCraft = craftItem.itemID;
		Dictionary<string, object> craft = GameManager.Instance.GetCraftDefinition(_selectedCraft);
		// Highlight only shows the list of materials. The have-all flag is acted on in
		// CraftButtonTapped.
		bool haveAll;
		descriptionLabel.text = craftItem.nameLabel.text + " needs " + ListItems((List<object>)craft["materials"], out haveAll);
	}

	/// <summary>
	/// Buy button of a material cell: pays its cash (or crystals) and stores it in the warehouse.
	/// </summary>
	public void BuyItem(StoreItemCell cell)
	{
		Dictionary<string, object> def = GameManager.Instance.GetItemDefinition(cell.itemID);
		int levelRequired = syUtils.GetAsInt(def["level_required"]);
		int cash = syUtils.GetAsInt(def["cash"]);
		int crystals = syUtils.GetAsInt(def["crystals"]);
		if (level < levelRequired)
		{
			HUD.Instance.DisplayMessage("Upgrade the craft house to level " + levelRequired + " to buy this");
			return;
		}
		// A crystal price takes precedence over cash. With crystals 5 and cash 200, only the
		// crystal count is checked and only crystals are charged.
		if (crystals > 0 ? PlayerInfo.GetCrystalCount() < crystals : PlayerInfo.Instance.cash < cash)
		{
			if (crystals > 0)
				HUD.Instance.ShowNotEnoughCrystalsAlert(null);
			else
				HUD.Instance.ShowNotEnoughCoinsAlert(null);
			return;
		}
		if (Game.Instance.CheckAvailableStorage(syUtils.GetAsInt(def["storage_type"])) == null)
		{
			HUD.Instance.DisplayMessage("You don't have enough room in your Warehouse to store this.");
			return;
		}

		// Storing, the sound, the message and the save all run only after payment. For crystals,
		// store is passed to SpendCrystals as the success callback, with no failure callback.
		System.Action store = () =>
		{
			Item.CreateAndStoreNewItem(cell.itemID);
			AudioManager.GetInstance().PlaySound("11_buyingConfirm");
			HUD.Instance.DisplayMessage(def["name"] + " has been sent to your Warehouse");
			GameManager.Instance.SaveGame();
		};
		if (crystals > 0)
		{
			NetworkManager.Instance.SpendCrystals(crystals, store, null);
		}
		else
		{
			PlayerInfo.Instance.AddCash(-cash);
			store();
		}
	}

	/// <summary>
	/// Craft button: turns the selected craft's materials from the warehouse into its product.
	/// </summary>
	public void CraftButtonTapped()
	{
		// The tap is ignored when no craft is highlighted or while IsClosed reports the house as
		// closed.
		if (_selectedCraft == 0 || IsClosed())
			return;

		Dictionary<string, object> craft = GameManager.Instance.GetCraftDefinition(_selectedCraft);
		int levelRequired = syUtils.GetAsInt(craft["level"]);
		if (level < levelRequired)
		{
			HUD.Instance.DisplayMessage("Upgrade the craft house to level " + levelRequired + " to craft this");
			return;
		}
		List<object> materials = (List<object>)craft["materials"];
		bool haveAll;
		string needs = ListItems(materials, out haveAll);
		if (!haveAll)
		{
			HUD.Instance.DisplayMessage("You don't have enough materials in your Warehouse: " + needs);
			return;
		}

		int productID = syUtils.GetAsInt(craft["itemID"]);
		// TakeItems runs only after ListItems has reported that every material is present.
		TakeItems(materials);
		Item.CreateAndStoreNewItem(productID);
		AudioManager.GetInstance().PlaySound("17_droppedSpecial");
		HUD.Instance.DisplayMessage(GameManager.Instance.GetItemDefinition(productID)["name"] + " has been sent to your Warehouse");
		// Starts the cooldown and saves.
		TownInfo.Instance.UseCraft();
		UpdateTable();
	}
}
