using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grand hall (town plot 5): the player's farm slots. An owned farm is visited, a new one is bought
/// (farmCosts: cash, and the grand hall level it needs); the farm left behind is saved first.
/// </summary>
public class CityHallMenu : TownPlotMenu
{
	public GameObject farmCellPrefab;

	int _selectedFarm = -1;

	protected override int PlotID { get { return 5; } }

	protected override void FillTable()
	{
		_selectedFarm = -1;
		for (int i = 0; GameManager.Instance.GetCostForFarm(i) != null; i++)
		{
			CraftItem cell = AddCell(farmCellPrefab).GetComponent<CraftItem>();
			cell.itemID = i;
			cell._delegate = gameObject;
			cell.nameLabel.text = "Farm " + (i + 1) + (i == PlayerInfo.Instance.currentFarmIndex ? " (you are here)" : "");
			cell.lockView.SetActive(syUtils.GetAsInt(GameManager.Instance.GetCostForFarm(i)["level"]) > level);
			cell.Deselect();
		}
	}

	bool IsOwned(int farmIndex)
	{
		List<Dictionary<string, object>> farms = PlayerInfo.Instance.farms;
		return farmIndex == PlayerInfo.Instance.currentFarmIndex || (farms != null && farmIndex < farms.Count && farms[farmIndex] != null);
	}

	public void Highlight(GameObject item)
	{
		if (_highlighted != null && _highlighted != item)
			_highlighted.GetComponent<CraftItem>().Deselect();
		_highlighted = item;

		_selectedFarm = item.GetComponent<CraftItem>().itemID;
		Dictionary<string, object> cost = GameManager.Instance.GetCostForFarm(_selectedFarm);
		descriptionLabel.text = IsOwned(_selectedFarm) ? "Go to Farm " + (_selectedFarm + 1)
			: "Buy Farm " + (_selectedFarm + 1) + " for " + cost["cash"] + " coins (Grand Hall level " + cost["level"] + ")";
	}

	/// <summary>
	/// Farm button: goes to the selected farm, buying it first if it is not owned yet.
	/// </summary>
	public void FarmButtonTapped()
	{
		if (_selectedFarm < 0)
			return;
		if (_selectedFarm == PlayerInfo.Instance.currentFarmIndex)
		{
			HUD.Instance.DisplayMessage("You are already on this farm");
			return;
		}

		if (IsOwned(_selectedFarm))
		{
			// Saving stores the farm being left in its slot.
			GameManager.Instance.SaveGame();
			GameManager.Instance.LoadFarmWithIndex(_selectedFarm);
			GameManager.Instance.SaveGame();
		}
		else
		{
			Dictionary<string, object> cost = GameManager.Instance.GetCostForFarm(_selectedFarm);
			int levelRequired = syUtils.GetAsInt(cost["level"]);
			int cash = syUtils.GetAsInt(cost["cash"]);
			if (level < levelRequired)
			{
				HUD.Instance.DisplayMessage("Upgrade the Grand Hall to level " + levelRequired + " to buy this farm");
				return;
			}
			if (PlayerInfo.Instance.cash < cash)
			{
				HUD.Instance.ShowNotEnoughCoinsAlert(null);
				return;
			}
			PlayerInfo.Instance.AddCash(-cash);
			GameManager.Instance.SaveGame();
			// Builds the new field and saves.
			GameManager.Instance.BuyNewFarm(_selectedFarm);
			AudioManager.GetInstance().PlaySound("11_buyingConfirm");
		}
		Dismiss();
	}
}
