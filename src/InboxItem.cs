/*
 * Shows one row of the gift inbox. InitWithInfo reads a gift record with "fr" and "giftid" entries
 * and fills the labels and icons from the friend list and the gift definitions. It keeps the
 * record and the owning InboxMenu so the row's buttons can report back to that menu. The friend
 * photo is downloaded later by a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

public class InboxItem : MonoBehaviour {

    public Image friendIcon;
    public Image giftIcon;
    public Text friendNameLabel;
    public Text descriptionLabel;
    public Text acceptButtonLabel;
    public Image highlightImage;

    public Dictionary<string, object> giftInfo;
    public InboxMenu _delegate;

    public void InitWithInfo( Dictionary<string, object> dict , InboxMenu del) {
        giftInfo = dict;
        _delegate = del;

        acceptButtonLabel.text = "Accept";

        // "fr" and "giftid" may arrive either as a list, whose first element is used, or as a bare
        // value; InboxMenu.AcceptItem unwraps "giftid" the same way.
        object fr_obj = dict["fr"];
        // The friend's name and photo are only looked up while logged in; otherwise the label and
        // the icon keep the prefab's.
        if ( FacebookHelper.loggedIn ) {
            string fr_id = string.Empty;
            if ( fr_obj is IList ) {
                fr_id = ((List<object>)fr_obj)[0].ToString();
            } else {
                fr_id = fr_obj.ToString();
            }

            Dictionary<string, object> fr_dict = FacebookHelper.FindFriendWithID(fr_id);
            if ( fr_dict != null ){
                friendNameLabel.text = fr_dict["name"].ToString();
                Dictionary<string, object> data_info_dict = (Dictionary<string, object>)fr_dict["picture"];
                Dictionary<string, object> url_dict = (Dictionary<string, object>)data_info_dict["data"];
                string url = url_dict["url"].ToString();
                if ( url != null && url.Length > 0){
                    StartCoroutine(fetchProfilePic(url));
                }
            }
        } 

        object gid_obj = dict["giftid"];
        int gift_id = 0;
        if ( gid_obj is IList ) {
            gift_id = syUtils.GetAsInt(((List<object>)gid_obj)[0]);
        } else {
            // A bare gift id must already be a boxed int, as in the tutorial record that InboxMenu
            // builds; any other boxed type makes this cast throw.
            gift_id = (int)gid_obj;
        }

        Dictionary<string, object> gift_dict = GameManager.Instance.GetGiftDefinition(gift_id);
       
        string name = gift_dict["name"].ToString();
        string iconName = gift_dict["iconName"].ToString();
        // Resources.Load paths carry no extension, so an iconName of "gift.png" loads
        // "Textures/gift".
        iconName = Path.GetFileNameWithoutExtension(iconName); //remove the extension

        if ( iconName != null && iconName.Length > 0 ) {
            string rsrc_loc = "Textures/" + iconName;
            giftIcon.sprite = Resources.Load(rsrc_loc, typeof(Sprite)) as Sprite;
        }

        descriptionLabel.text = "Sent you a gift of " + name;
    }

    public void AcceptButtonTapped(){
        AudioManager.GetInstance().PlayConfirmSound();
        _delegate.AcceptItem( this );
    }

    /// <summary>
    /// This row turns its own highlight on before it tells the menu, and the menu then deselects
    /// the row that was selected before.
    /// </summary>
    public void Highlight(){
        AudioManager.GetInstance().PlayConfirmSound();
        highlightImage.gameObject.SetActive(true);
        _delegate.Highlight(this);
    }

    public void Deselect(){
        highlightImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits for the download to finish, then wraps the whole texture in a sprite with its pivot at
    /// the centre.
    /// </summary>
    IEnumerator fetchProfilePic( string url ) {
        WWW www = new WWW(url);
        yield return www;

        Texture2D profilePic = www.texture;
        friendIcon.sprite = Sprite.Create( profilePic, new Rect(0,0,profilePic.width,profilePic.height), new Vector2(0.5f,0.5f));

    }

}
