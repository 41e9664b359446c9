using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Upgrade panel of a town plot: the next level's price, or the time left while TownInfo builds it.
/// The price of the step from level L is in the definition's levels[L], as for farm buildings.
/// </summary>
public class UpgradeTownBuilding : MonoBehaviour
{
	public delegate void UpgradedDelegate();
	public static event UpgradedDelegate OnUpgraded;

	public Text upgradeLabel;
	public Text upgradeCountLabel;
	public Text timeLeftLabel;
	public Image upgradeIcon;
	public Button upgradeButton;

	public Sprite cashIcon;
	public Sprite crystalIcon;

	int _plotID;
	int _cash;
	int _crystals;
	bool _canUpgrade;

	public void Init(int plotID)
	{
		_plotID = plotID;
		gameObject.SetActive(true);
		Refresh();
	}

	// The countdown runs while the panel is open, and the panel turns back once TownInfo.Tick ends the upgrade.
	void Update()
	{
		if (_plotID > 0)
			Refresh();
	}

	void Refresh()
	{
		Dictionary<string, object> info = TownInfo.Instance.GetBuildingInfoForPlotID(_plotID);
		Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(syUtils.GetAsInt(info["typeid"]));
		int level = syUtils.GetAsInt(info["level"]);
		bool building = syUtils.GetAsInt(info["build_status"]) == (int)GameEntity.BuildStatus.BuildStatus_Building;
		bool isMax = level >= syUtils.GetAsInt(def["level_count"]);
		_canUpgrade = !building && !isMax;

		upgradeButton.gameObject.SetActive(_canUpgrade);
		upgradeCountLabel.gameObject.SetActive(_canUpgrade);
		upgradeIcon.gameObject.SetActive(_canUpgrade);
		timeLeftLabel.gameObject.SetActive(building);

		if (isMax)
		{
			upgradeLabel.text = "Fully Upgraded";
			return;
		}
		upgradeLabel.text = (building ? "Upgrading to Level " : "Upgrade to Level ") + (level + 1);

		if (building)
		{
			long left = (long)(syUtils.GetAsLong(info["build_start"]) + syUtils.GetAsLong(info["build_duration"])) - (long)Game.Instance.GetAbsoluteMachineTime();
			timeLeftLabel.text = "Done in " + syUtils.FormatSecondsToTimeString((int)Mathf.Max(0, left));
			return;
		}

		Dictionary<string, object> next = (Dictionary<string, object>)((List<object>)def["levels"])[level];
		_cash = syUtils.GetAsInt(next["cash"]);
		// Crystals count only when the level has no cash price.
		_crystals = _cash > 0 ? 0 : syUtils.GetAsInt(next["favors"]);
		bool canAfford = _crystals > 0 ? PlayerInfo.GetCrystalCount() >= _crystals : PlayerInfo.Instance.cash >= _cash;

		upgradeIcon.sprite = _crystals > 0 ? crystalIcon : cashIcon;
		upgradeCountLabel.text = (_crystals > 0 ? _crystals : _cash).ToString();
		upgradeCountLabel.color = canAfford ? Color.gray : Color.red;
	}

	public void UpgradeButtonTapped()
	{
		Refresh();
		if (!_canUpgrade)
			return;

		if (_crystals > 0)
		{
			if (PlayerInfo.GetCrystalCount() < _crystals)
			{
				HUD.Instance.ShowNotEnoughCrystalsAlert(null);
				return;
			}
			NetworkManager.Instance.SpendCrystals(_crystals, StartUpgrade, null);
		}
		else if (PlayerInfo.Instance.cash < _cash)
		{
			HUD.Instance.ShowNotEnoughCoinsAlert(null);
		}
		else
		{
			PlayerInfo.Instance.AddCash(-_cash);
			StartUpgrade();
		}
	}

	void StartUpgrade()
	{
		// UpgradeBuilding saves the game, cash included.
		TownInfo.Instance.UpgradeBuilding(_plotID);
		AudioManager.GetInstance().PlaySound("05_placebuilding_01");
		Refresh();
		if (OnUpgraded != null)
			OnUpgraded();
	}
}
