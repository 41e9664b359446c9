/*
 * Fills one trading-post order row from an order dictionary and tracks whether the row is
 * highlighted. Init reads the reward and timing fields, shows either crystals or cash in the first
 * reward slot, reuses the second slot for experience when there is any, and writes the time left.
 * Highlight shows the highlight view and reports this row to the owning menu, while Deselect only
 * hides the view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class OrderItem : MonoBehaviour 
{
	public Text nameLabel;
	public Image cashIcon;
	public Text cashAmount;
	public Image crystalIcon;
	public Text crystalAmount;

	public Text expiresLabel;

	public Image highlightView;
	public GameObject lockView;

	public TradingPostMenu _delegate;

	public ulong orderID = 0;

	public Sprite cashSprite;
	public Sprite crystalSprite;
	public Sprite expSprite;

	public void Init(Dictionary<string, object> dict)
	{
		orderID = syUtils.GetAsLong(dict["uid"]);
		ulong duration = syUtils.GetAsLong(dict["duration"]);
		string buyer = dict["buyer"].ToString();
		int cashReward = syUtils.GetAsInt(dict["cash"]);
		int crystalReward = syUtils.GetAsInt(dict["crystals"]);
		int expReward = syUtils.GetAsInt(dict["exp"]);
		ulong startTime = syUtils.GetAsLong(dict["startTime"]);

		//assume for now just one reward type to display
		crystalIcon.gameObject.SetActive(false);
		crystalAmount.gameObject.SetActive(false);

		nameLabel.text = buyer;
		// Crystals take priority: an order with both crystals and cash shows only the crystal
		// amount, in the cash widgets with the crystal sprite.
		if(crystalReward > 0){
			cashAmount.text = crystalReward.ToString();
			cashIcon.sprite = crystalSprite;
		}else{
			cashAmount.text = cashReward.ToString();
			cashIcon.sprite = cashSprite;
		}

		if(expReward > 0){
			crystalIcon.gameObject.SetActive(true);
			crystalAmount.gameObject.SetActive(true);

			crystalAmount.text = expReward.ToString();
			crystalIcon.sprite = expSprite;
		}

		ulong now = Game.Instance.GetAbsoluteMachineTime();
		// The end time and now are cast to long so the difference can go negative before being
		// clamped to zero; start 1000, duration 3600 and now 4000 give 600 seconds left, and now
		// 5000 gives 0.
		int durationLeft = (int)Mathf.Max(0, (float)((long)(startTime+duration) - (long)now));
		string durationStr = syUtils.FormatSecondsToTimeString(durationLeft);
		expiresLabel.text = "Expires in " + durationStr;
	}

	public void Highlight()
	{
		highlightView.gameObject.SetActive(true);
		_delegate.Highlight(this);
	}

	public void Deselect()
	{
		highlightView.gameObject.SetActive(false);
	}
}
