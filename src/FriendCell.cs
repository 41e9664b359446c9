/*
 * Fills one friend row from either a dictionary of friend info or an IUserProfile, sets the name
 * and picture, and on selection asks NetworkManager to visit that friend. The dictionary path
 * downloads the picture in a coroutine, while the profile path builds the sprite from the
 * profile's own texture. The initializer that ran decides which visit call is made, and friendInfo
 * takes precedence if both are set. Afterwards the cell hides whichever menu registered itself as
 * a delegate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public class FriendCell : MonoBehaviour
{
	public Image profileImg;
	public string fbID;
	public Text titleLabel;

	private Dictionary<string, object> friendInfo;
	private IUserProfile friendProfile;
	public FriendsMenu friendMenuDelegate;
	public SocialMenu socialMenuDelegate;
	
	public void InitWithFriendInfo(Dictionary<string, object> dict)
	{
		friendInfo = dict;
		titleLabel.text = friendInfo["name"].ToString();

		// Expects nested picture, data and url entries; a missing key throws KeyNotFoundException,
		// and a value that is not a dictionary throws InvalidCastException.
		Dictionary<string, object> picDict = (Dictionary<string, object>)friendInfo["picture"];
		Dictionary<string, object> dataDict = (Dictionary<string, object>)picDict["data"];

		string documentURL = dataDict["url"].ToString();

		ProfilePhotoCallback(documentURL);
	}

	public void InitWithFriendProfile(IUserProfile profile)
	{
		friendProfile = profile;
		titleLabel.text = friendProfile.userName;

		Texture2D _profilePicture = friendProfile.image;
		
		// 100 pixels per unit equals Sprite.Create's default, so sprites from both paths end up
		// the same scale.
		profileImg.sprite = Sprite.Create(friendProfile.image, new Rect(0, 0, _profilePicture.width, _profilePicture.height), new Vector2(0.5f, 0.5f),100.0f);
	}

	public 	void ProfilePhotoCallback(string photoURL)
	{
		StartCoroutine(fetchProfilePic(photoURL));
	}

	System.Collections.IEnumerator fetchProfilePic(string url)
	{
		WWW www = new WWW(url);
		
		// Yielding the WWW resumes the coroutine once the request completes.
		yield return www;
		// assign texture
		Texture2D profilePic = www.texture;
		profileImg.sprite = Sprite.Create(profilePic, new Rect(0, 0, profilePic.width, profilePic.height), new Vector2(0.5f, 0.5f));
	}

	public void VisitFriend()
	{
		if(null != friendInfo)
		{
			Debug.Log("Visiting friend with id: " + friendInfo["id"].ToString());
			NetworkManager.Instance.VisitFacebookUser(friendInfo["id"].ToString());
		}
		else if(null != friendProfile)
		{
			Debug.Log("Visiting friend with id: " + friendProfile.id);
			NetworkManager.Instance.VisitGooglePlayUser(friendProfile.id);
		}
		
		// Both delegates are checked, so a cell dismisses whichever menu created it.
		if(null != friendMenuDelegate)
		{
			friendMenuDelegate.Dismiss();
		}

		if(null != socialMenuDelegate)
		{
			socialMenuDelegate.Dismiss();
		}
	}
}
