using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trading post (town plot 6, whose level PlayerInfo.GenerateNewOrder reads): lists the buyers'
/// orders, topping them up to three, and fills the selected one from the warehouse for its reward.
/// </summary>
public class TradingPostMenu : TownPlotMenu
{
	public enum OrderType
	{
		Order_Clothing,
		Order_Flowers,
		Order_Hats,
		Order_Toy,
		Order_Wool,
	}

	public GameObject orderItemPrefab;

	ulong _selectedOrder;

	protected override int PlotID { get { return 6; } }

	protected override void FillTable()
	{
		_selectedOrder = 0;
		List<Dictionary<string, object>> orders = PlayerInfo.Instance.GetCurrentOrders();
		// A type without items gives no order, so a few draws are allowed.
		for (int tries = 0; orders.Count < 3 && tries < 10; tries++)
			PlayerInfo.Instance.GenerateNewOrder((OrderType)Random.Range(0, 5));

		foreach (Dictionary<string, object> order in orders)
		{
			OrderItem cell = AddCell(orderItemPrefab).GetComponent<OrderItem>();
			cell._delegate = this;
			cell.Init(order);
			cell.Deselect();
		}
	}

	public void Highlight(OrderItem item)
	{
		AudioManager.GetInstance().PlayConfirmSound();
		if (_highlighted != null && _highlighted != item.gameObject)
			_highlighted.GetComponent<OrderItem>().Deselect();
		_highlighted = item.gameObject;

		_selectedOrder = item.orderID;
		bool haveAll;
		descriptionLabel.text = "Wants " + ListItems((List<object>)PlayerInfo.Instance.GetOrderInfoForUID(_selectedOrder)["items"], out haveAll);
	}

	/// <summary>
	/// Fill button: hands over the selected order's items from the warehouse for its reward.
	/// </summary>
	public void FillOrderButtonTapped()
	{
		Dictionary<string, object> order = PlayerInfo.Instance.GetOrderInfoForUID(_selectedOrder);
		if (order == null)
			return;

		List<object> items = (List<object>)order["items"];
		bool haveAll;
		string needs = ListItems(items, out haveAll);
		if (!haveAll)
		{
			HUD.Instance.DisplayMessage("You don't have enough items in your Warehouse: " + needs);
			return;
		}

		TakeItems(items);
		int cash = syUtils.GetAsInt(order["cash"]);
		PlayerInfo.Instance.AddCash(cash);
		PlayerInfo.Instance.AddExp(syUtils.GetAsInt(order["exp"]));
		PlayerInfo.Instance.RemoveOrder(_selectedOrder);
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_EarnMoney, 0, cash);
		AudioManager.GetInstance().PlaySound("12_sellingConfirm");
		HUD.Instance.DisplayMessage(order["buyer"] + " paid you " + cash + " coins");
		GameManager.Instance.SaveGame();
		UpdateTable();
	}
}
