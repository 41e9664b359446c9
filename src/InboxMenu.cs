/*
 * Shows the gift inbox. Show activates the panel and rebuilds one InboxItem row for each record in
 * GameManager's inbox, plus a placeholder gift row during the tutorial's gift-collecting step.
 * Rows call Highlight to keep a single selection and AcceptItem to claim a gift. Accepting grants
 * the gift through Game, reports the request id to the server, removes the row and saves the game.
 */
using System.Collections.Generic;
using UnityEngine;

public class InboxMenu : MonoBehaviour {
	public GameObject scrollView;
	List<GameObject> itemsList;
	public UnityEngine.UI.Text titleLabel;
	public GameObject inboxItemPrefab;
	InboxItem selected;

	public void Show()
	{
		this.gameObject.SetActive(true);
		titleLabel.text = "You've Got Mail!";

		UpdateTable();
	}

	public void Dismiss()
	{
		this.gameObject.SetActive(false);
		HUD.Instance.HideInboxAlert();
	}

	void UpdateTable () {
		// Clear destroys the previous rows and replaces the list, so repeated Show calls do not
		// stack duplicate rows; it also creates itemsList on first use, which the Add calls below
		// depend on.
		Clear ();

		List<object> inbox_arr = GameManager.Instance.inboxItems;
		if ( null != inbox_arr ) {

			foreach (Dictionary<string, object> dict in inbox_arr) {
				GameObject obj = GameObject.Instantiate(inboxItemPrefab);
				obj.transform.SetParent(scrollView.transform);
				obj.transform.localScale = Vector3.one;
				// With the scale reset and sizeDelta set to zero, each row's size equals the area
				// between its anchors inside the scroll view.
				obj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
				obj.GetComponent<InboxItem>().InitWithInfo(dict, this);
				itemsList.Add(obj);
			}
		}

		if ( QuestManager.Instance.IsTutorialMode() && QuestManager.Instance.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_CollectGift ) {
			Dictionary<string, object> tutorial_dict = new Dictionary<string, object>();
			// The tutorial record has the shape InitWithInfo reads: "fr" as a plain string,
			// "giftid" as a boxed int, and a non-empty "id" so that AcceptItem will process it.
			tutorial_dict.Add("fr", "0");
			tutorial_dict.Add("giftid", 27);
			tutorial_dict.Add("id", "0");

			GameObject obj = GameObject.Instantiate(inboxItemPrefab);
			obj.transform.SetParent(scrollView.transform);
			obj.transform.localScale = Vector3.one;
			obj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
			obj.GetComponent<InboxItem>().InitWithInfo(tutorial_dict, this);
			itemsList.Add(obj);
		}
	}

	void Clear() {
		if(null != itemsList)
		{
			foreach( GameObject obj in itemsList ) {
				Destroy(obj);
			}
		}

		itemsList = new List<GameObject>();
	}

	public void Highlight( InboxItem item ) {
		// Only a different, earlier selection is deselected; the tapped item has already lit its
		// own highlight.
		if( item != selected && selected != null ) {
			selected.Deselect();
		}

		selected = item;
	}

	public void AcceptItem(InboxItem item){
		Dictionary<string,object> item_dict = item.giftInfo;
		string id = item_dict["id"].ToString();
		if ( item_dict != null && id != null && id.Length > 0){

			object gid_obj = item_dict["giftid"];
			int gift_id = 0;
			if ( gid_obj is System.Collections.IList ) {
				gift_id = syUtils.GetAsInt(((List<object>)gid_obj)[0]);
			} else {
				gift_id = (int)gid_obj;
			}

			// need to find which type it is
			Dictionary<string, object> gift_dict = GameManager.Instance.GetGiftDefinition( gift_id );
			int item_typeid = syUtils.GetAsInt( gift_dict["itemID"] );
			int gift_type = syUtils.GetAsInt( gift_dict["giftType"] );

			// ReceiveGift decides whether the gift is granted; on false the row stays and nothing
			// is sent to the server or saved.
			bool res = Game.Instance.ReceiveGift((Game.RequestGiftType)gift_type, item_typeid);

			if( res )
			{
				List<string> requets_ids = new List<string>();
				requets_ids.Add(item_dict["id"].ToString());
				NetworkManager.Instance.RequestUserAcceptRequest( requets_ids );

				// The row is taken out of itemsList before it is destroyed, so the next Clear does
				// not try to destroy it again.
				itemsList.Remove( item.gameObject );
				GameObject.Destroy( item.gameObject );

				GameManager.Instance.SaveGame();

				// Accepting a decoration gift also closes the inbox.
				if( (Game.RequestGiftType)gift_type == Game.RequestGiftType.RequestGift_Decoration ) {
					Dismiss();
				}
			}


			
		}

	}
}
