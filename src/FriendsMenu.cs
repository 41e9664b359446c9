/*
 * Lists the entries of FacebookHelper.friendsList as FriendCell rows under a scroll view, and
 * shows or hides itself through the Animator's isHidden flag. Show rebuilds the table each time,
 * destroying the earlier rows first. Dismiss starts the hide animation and deactivates the object
 * one second later through a coroutine started by name, which Show stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;

public class FriendsMenu : MonoBehaviour 
{
	public GameObject friendCellPrefab;
	public GameObject scrollView;
	FriendCell selected;

	private List<GameObject> itemList;

	public void Show()
	{
		// A hide still pending from a Dismiss within the last second would deactivate the shown menu.
		StopCoroutine("MenuDidHideCallback");
		this.GetComponent<Animator>().enabled = true;
		this.gameObject.SetActive(true);
		UpdateTable();
		this.gameObject.GetComponent<Animator>().enabled = true;
		this.gameObject.GetComponent<Animator>().SetBool("isHidden", false);
	}

	void Clear()
	{
		if(null != itemList)
		{
			foreach(GameObject go in itemList)
			{
				Destroy(go);
			}
		}

		// Creating a fresh list here also covers the first call, when itemList is still null.
		itemList = new List<GameObject>();
	}

	void UpdateTable()
	{
		Clear();

		// Fill the table
		List<object> friendsList  = FacebookHelper.friendsList;

		if(null != friendsList)
		{
			// The foreach casts each entry to Dictionary<string, object> and throws if an entry is
			// of another type.
			foreach(Dictionary<string, object> dict in friendsList)
			{
				GameObject prefabInstance = Instantiate(friendCellPrefab);
				prefabInstance.transform.SetParent(scrollView.transform);

				// Resetting scale and zeroing sizeDelta after reparenting keeps each row at unit
				// scale and sized by its anchors.
				prefabInstance.transform.localScale = Vector3.one;
				prefabInstance.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
				prefabInstance.GetComponent<FriendCell>().InitWithFriendInfo(dict);
				prefabInstance.GetComponent<FriendCell>().friendMenuDelegate = this;

				itemList.Add(prefabInstance);
			}
		}
	}

	public void Dismiss()
	{
		this.gameObject.GetComponent<Animator>().enabled = true;
		this.gameObject.GetComponent<Animator>().SetBool("isHidden", true);
		// Started by name so that Show can cancel it with StopCoroutine(string).
		StartCoroutine("MenuDidHideCallback");
	}

	IEnumerator MenuDidHideCallback() 
	{
		yield return new WaitForSeconds(1.0F);
		this.gameObject.SetActive(false);
	}

	public void DebugVistFriend()
	{
		string debugFriend = "100000000000001";
		Debug.Log("Visiting friend with id: " + debugFriend);
		NetworkManager.Instance.VisitFacebookUser(debugFriend);
	}
}
