using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the post office, craft house, fair ground, grand hall and trading post menus share, as
/// ChurchMenu does it for the church: the plot's level, its upgrade panel, the wait view while the
/// building's cooldown (kept by TownInfo) runs, and the list of cells under scrollView.
/// </summary>
public abstract class TownPlotMenu : MonoBehaviour
{
	public Text levelLabel;
	public Text descriptionLabel;
	public Text waitLabel;
	public GameObject scrollView;
	public UpgradeTownBuilding upgradePanel;

	protected int level;
	protected GameObject _highlighted;
	List<GameObject> itemsList = new List<GameObject>();

	protected abstract int PlotID { get; }
	protected abstract void FillTable();

	// Seconds until the building may be used again; 0 or less when open.
	protected virtual long CooldownLeft() { return 0; }

	protected long SecondsLeft(ulong lastUsed, ulong waitTime)
	{
		return (long)(lastUsed + waitTime) - (long)Game.Instance.GetAbsoluteMachineTime();
	}

	public void Show()
	{
		gameObject.SetActive(true);
		level = syUtils.GetAsInt(TownInfo.Instance.GetBuildingInfoForPlotID(PlotID)["level"]);
		levelLabel.text = "Level " + level;
		descriptionLabel.text = string.Empty;
		upgradePanel.Init(PlotID);
		UpdateTable();
	}

	public void Dismiss()
	{
		gameObject.SetActive(false);
	}

	public void UpdateTable()
	{
		foreach (GameObject cell in itemsList)
			Destroy(cell);
		itemsList.Clear();
		_highlighted = null;

		long left = CooldownLeft();
		scrollView.SetActive(left <= 0);
		waitLabel.gameObject.SetActive(left > 0);
		if (left > 0)
		{
			waitLabel.text = "Closed! Come back in " + syUtils.FormatSecondsToTimeString((int)left);
			return;
		}
		FillTable();
	}

	protected GameObject AddCell(GameObject prefab)
	{
		GameObject cell = Instantiate(prefab);
		cell.transform.SetParent(scrollView.transform);
		cell.transform.localScale = Vector3.one;
		cell.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		itemsList.Add(cell);
		return cell;
	}

	protected bool IsClosed()
	{
		if (CooldownLeft() <= 0)
			return false;
		UpdateTable();
		HUD.Instance.DisplayMessage("Closed! Come back in " + syUtils.FormatSecondsToTimeString((int)CooldownLeft()));
		return true;
	}

	// needs = [{id, count}] (a craft's materials, an order's items): "2 x Wool (1), ..." with the
	// warehouse counts in brackets.
	protected string ListItems(List<object> needs, out bool haveAll)
	{
		haveAll = true;
		string text = string.Empty;
		foreach (Dictionary<string, object> need in needs)
		{
			int id = syUtils.GetAsInt(need["id"]);
			int count = syUtils.GetAsInt(need["count"]);
			int have = Game.Instance.GetWarehouseItemCount(id);
			haveAll &= have >= count;
			text += (text.Length > 0 ? ", " : "") + count + " x " + GameManager.Instance.GetItemDefinition(id)["name"] + " (" + have + ")";
		}
		return text;
	}

	protected void TakeItems(List<object> needs)
	{
		foreach (Dictionary<string, object> need in needs)
		{
			for (int i = 0; i < syUtils.GetAsInt(need["count"]); i++)
			{
				Item item = Game.Instance.FindWarehouseItemOfType(syUtils.GetAsInt(need["id"]));
				Game.Instance.SellItem(item, false);
				Destroy(item.gameObject);
			}
		}
	}
}
