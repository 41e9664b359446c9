using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Post office (town plot 1): lists the gifts up to the next level (that level's shown locked) and
/// sends one to each Facebook friend, which starts the post office's cooldown.
/// </summary>
public class PostOfficeMenu : TownPlotMenu
{
	public GameObject itemCellPrefab;

	protected override int PlotID { get { return 1; } }

	protected override long CooldownLeft()
	{
		return SecondsLeft(TownInfo.Instance.postOfficeLastUsedTime, TownInfo.Instance.postOfficeWaitTime);
	}

	protected override void FillTable()
	{
		foreach (Dictionary<string, object> def in GameManager.Instance.GetGiftsForLevel(level + 1))
		{
			StoreItemCell cell = AddCell(itemCellPrefab).GetComponent<StoreItemCell>();
			cell.InitWithGiftItem(def, level);
			cell.SetDelegate(gameObject);
		}
	}

	public void Highlight(StoreItemCell cell)
	{
		if (_highlighted != null && _highlighted != cell.gameObject)
			_highlighted.GetComponent<StoreItemCell>().Deselect();
		_highlighted = cell.gameObject;

		descriptionLabel.text = "Send " + GameManager.Instance.GetGiftDefinition(cell.itemID)["name"] + " to your friends";
	}

	public void SendItem(StoreItemCell cell)
	{
		if (!GameManager.Instance.enablePostOffice)
		{
			HUD.Instance.DisplayMessage("The post office is closed");
			return;
		}
		if (IsClosed())
			return;

		Dictionary<string, object> def = GameManager.Instance.GetGiftDefinition(cell.itemID);
		int levelRequired = syUtils.GetAsInt(def["level"]);
		if (levelRequired > level)
		{
			HUD.Instance.DisplayMessage("Upgrade the post office to level " + levelRequired + " to send this gift");
			return;
		}

		if (FacebookHelper.friendsList != null)
			foreach (Dictionary<string, object> friend in FacebookHelper.friendsList)
				NetworkManager.Instance.SendGift(friend["id"].ToString(), cell.itemID);
		// Starts the cooldown, tells the quests and saves.
		TownInfo.Instance.UsePostOffice();
		AudioManager.GetInstance().PlaySound("11_buyingConfirm");
		HUD.Instance.DisplayMessage(def["name"] + " has been sent to your friends!");
		UpdateTable();
	}
}
