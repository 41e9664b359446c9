using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The town: six plots ("1".."6" in TownInfo) drawn at their levels. Tapping a built plot opens its
/// building's menu; tapping an empty plot (level 0) opens the panel that builds it.
/// </summary>
public class TownMenu : MonoBehaviour
{
	/// <summary>
	/// The values are the town buildings' definition ids (TownInfo saves them as "typeid").
	/// </summary>
	public enum TownBuildingType
	{
		TownBuildingType_GrandHall = 24,
		TownBuildingType_Church = 27,
		TownBuildingType_FairGround = 30,
		TownBuildingType_PostOffice = 33,
		TownBuildingType_CraftHouse = 34,
		TownBuildingType_SupplyStore = 37,
	}

	// plots[i] shows plot i+1
	public List<TownBuilding> plots;

	public PostOfficeMenu postOfficeMenu;
	public CraftsMenu craftsMenu;
	public FairMenu fairMenu;
	public ChurchMenu churchMenu;
	public CityHallMenu cityHallMenu;
	public TradingPostMenu tradingPostMenu;

	public UpgradeTownBuilding upgradePanel;

	public void Show()
	{
		gameObject.SetActive(true);
		upgradePanel.gameObject.SetActive(false);
		UpdatePlots();
	}

	public void Dismiss()
	{
		gameObject.SetActive(false);
	}

	// Upgrades finish while the town is open, so the plots follow TownInfo every frame.
	void Update()
	{
		UpdatePlots();
	}

	void UpdatePlots()
	{
		for (int i = 0; i < plots.Count; i++)
		{
			int level = syUtils.GetAsInt(TownInfo.Instance.GetBuildingInfoForPlotID(i + 1)["level"]);
			if (plots[i]._level != level)
				plots[i].SetLevel(level);
		}
	}

	public void PlotTapped(int plotID)
	{
		AudioManager.GetInstance().PlayConfirmSound();
		int level = syUtils.GetAsInt(TownInfo.Instance.GetBuildingInfoForPlotID(plotID)["level"]);
		if (level == 0)
		{
			upgradePanel.Init(plotID);
			return;
		}

		switch (plotID)
		{
		case 1: postOfficeMenu.Show(); break;
		case 2: craftsMenu.Show(); break;
		case 3: fairMenu.Show(); break;
		case 4: churchMenu.Show(); break;
		case 5: cityHallMenu.Show(); break;
		case 6: tradingPostMenu.Show(); break;
		}
	}
}
