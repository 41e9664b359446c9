/*
 * Drives a two-tab friends panel for Facebook and Google Play. Show opens the panel, a tab method
 * rebuilds the list, and Dismiss destroys the rows and hides the panel. Each tab method sets
 * viewingMode and the tab sprites and destroys the previous rows. It then either shows the shared
 * connect button or creates one friendItemPrefab row per friend under scrollView and records it in
 * itemList. The mode left by Show or a tab method decides which service ConnectToFBButtonTapped
 * logs into.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class SocialMenu : MonoBehaviour
{
	// Prefab
	public Button facebookTab;
	public Button googleTab;
	public Button connectToFacebookButton;
	public Text description;
	public GameObject scrollView;
	public Text connectButtonLabel;
	public GameObject friendItemPrefab;
	public Sprite tabSelected;
	public Sprite tabDeselected;
	public GameObject loadingAnim;

	/// <summary>
	/// Members start at 1, so a viewingMode of 0 matches neither branch in ConnectToFBButtonTapped,
	/// which then only hides the connect button.
	/// </summary>
	public enum SocialViewMode
	{
		ViewFacebook = 1,
		ViewGoogle = 2,
	}

	public SocialViewMode viewingMode;

	/// <summary>
	/// Null until the first tab method runs; each tab method replaces it with a fresh list after
	/// clearing the old rows.
	/// </summary>
	private List<GameObject> itemList;	// keeping track of friend gameobjects, so we can clear them;

	public void Show()
	{
		gameObject.SetActive (true);
		// When already logged in, the Facebook tab is built at once, which needs
		// FacebookHelper.friendsList to be non-null because ShowFBFriends iterates it.
		if (FacebookHelper.loggedIn) {
			ShowFBFriends ();
		} else {
			facebookTab.image.sprite = tabSelected;
			googleTab.image.sprite = tabDeselected;
			viewingMode = SocialViewMode.ViewFacebook;

			connectToFacebookButton.gameObject.SetActive(true);
		}
	}

	public void Dismiss()
	{
		ClearScrollView();
		gameObject.SetActive (false);
	}
		
	public void ConnectToFBButtonTapped()
	{
		connectToFacebookButton.gameObject.SetActive (false);
		if (viewingMode == SocialViewMode.ViewFacebook) {
			loadingAnim.gameObject.SetActive (true);
			FacebookHelper.Login (delegate(bool success) {
				loadingAnim.gameObject.SetActive(false);
				// The coroutine is started by its name as a string, so renaming
				// LoadFacebookFriends breaks this call without a compile error.
				StartCoroutine("LoadFacebookFriends");
			});
		} else if (viewingMode == SocialViewMode.ViewGoogle) {
			GooglePlayHelper.Login(delegate(bool success) {
				if (success) {
					ShowGooglePlayFriends();
				} else {					
					GameManager.ShowCustomMessage ("Failed to connect to Google Play", null, null);
				}
			});
		}
	}

	IEnumerator LoadFacebookFriends()
	{
		// Polls once per frame until the friend list arrives; Unity stops the coroutine if this
		// object is deactivated, for example by Dismiss.
		while (FacebookHelper.friendsList == null) {
			yield return null;
		}
		ShowFBFriends ();
	}

	public void InviteFriendsButtonTapped()
	{
		if (viewingMode == SocialViewMode.ViewFacebook) {
		} else if (viewingMode == SocialViewMode.ViewGoogle) {
		}
	}

    public void ShowGooglePlayFriends()
    {
		viewingMode = SocialViewMode.ViewGoogle;
		facebookTab.image.sprite = tabDeselected;
		googleTab.image.sprite = tabSelected;    
		ClearScrollView();
		itemList = new List<GameObject>();

		if (!GooglePlayHelper.isLoggedIn) {
			connectToFacebookButton.gameObject.SetActive (true);
			// The same connect button serves both tabs; only its label and the description text
			// change.
			connectButtonLabel.text = "Connect to Google Play";
			description.text = "Connect to Google Play to sync your progress and send gifts to friends!";
			return;
		} else {
			description.text = "Connected as " + GooglePlayHelper.nickname;
			connectToFacebookButton.gameObject.SetActive (false);
        }

        // Rows are added when the asynchronous load reports success, to whatever itemList is
        // current at that moment, so a later ClearScrollView still destroys them.
        GooglePlayHelper.LoadFriends(delegate (bool success) {
            if (success && GooglePlayHelper.friendsList != null)
            {
                foreach (IUserProfile profile in GooglePlayHelper.friendsList)
                {
                    GameObject friendItem = Instantiate(friendItemPrefab);
                    // SetParent keeps the world transform by default, so local scale is reset to
                    // one afterwards, and a zero sizeDelta makes the row's size follow its
                    // anchors.
                    friendItem.transform.SetParent(scrollView.transform);
                    friendItem.transform.localScale = Vector3.one;
                    friendItem.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

                    FriendCell cell = friendItem.GetComponent<FriendCell>();
                    cell.socialMenuDelegate = this;
                    cell.InitWithFriendProfile(profile);

                    if (itemList != null)
                    {
                        itemList.Add(friendItem);
                    }
                }
            }
        });
    }
    
	public void ShowFBFriends()
	{
		viewingMode = SocialViewMode.ViewFacebook;
        description.text = "Connect to Facebook to sync your progress and send gifts to friends!";
		facebookTab.image.sprite = tabSelected;
		googleTab.image.sprite = tabDeselected;
		ClearScrollView();
		itemList = new List<GameObject>();

		if (!FacebookHelper.loggedIn) {
			connectToFacebookButton.gameObject.SetActive (true);
			connectButtonLabel.text = "Connect to Facebook";
			return;
		} else {
			connectToFacebookButton.gameObject.SetActive (false);
		}

		List<object> friends = FacebookHelper.friendsList;
		// Each entry must be a Dictionary<string,object>; the foreach cast throws
		// InvalidCastException on any other element type.
		foreach (Dictionary<string,object> friend in friends) {
			GameObject friendItem = Instantiate(friendItemPrefab);
			friendItem.transform.SetParent(scrollView.transform);
			friendItem.transform.localScale = Vector3.one;
			friendItem.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

			FriendCell cell = friendItem.GetComponent<FriendCell>();
			cell.socialMenuDelegate = this;
			cell.InitWithFriendInfo(friend);

			itemList.Add(friendItem);
		}
	}

	void ClearScrollView()
	{
		if (itemList == null) {
			return;
		}
		foreach (GameObject item in itemList) {
			// Destroy takes effect at the end of the frame, but the list is cleared straight away
			// so later adds start from empty.
			Destroy(item);
		}
		itemList.Clear ();
	}
}
