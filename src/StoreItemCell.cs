/*
 * Fills and drives one purchasable entry in several store-style menus. One of the Init methods
 * copies an item definition dictionary into the price button, icon, quantity, lock and limited
 * views, and SetDelegate stores the owning menu's GameObject. Highlight and buyButtonTapped look
 * up BuySheepMenu, StoreMenu, PostOfficeMenu and CraftsMenu components on that object and forward
 * the event to whichever are present. During the tutorial the two Animators flash the cell:
 * InitWithItemDef turns on the highlight flash for the target item, and Highlight moves the flash
 * to the buy button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class StoreItemCell : MonoBehaviour {
    // prefab 
    public Button buyButton;
    public Text buttonText;
    public Image isLimitedImg;
    public Button highlightButton;
    public GameObject lockView;
    public Text lockText;

    public Image iconImage;
    public Image detailIcon;
    public Text quantityLabel;

    public Sprite cashSprite;
    public Sprite crystalSprite;
    public Sprite blankSprite;
    public Sprite femaleIcon;
    public Sprite maleIcon;

    public Animator highLightAnimator;
    public Animator buyButtonAnimator;
    // params
    public int itemID;
    /// <summary>
    /// GameObject of the owning menu, searched for menu components in Highlight and
    /// buyButtonTapped; set through SetDelegate.
    /// </summary>
    public GameObject _delegate;

    public void Highlight()
    {
        AudioManager.GetInstance().PlayConfirmSound();

        // Full alpha shows the highlight overlay; Deselect hides it again by setting alpha to 0.
        highlightButton.GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);

        // If the delegate carries more than one menu component, each one receives the call; a null
        // delegate skips forwarding, but the sound and flash steps still run.
        if (_delegate != null)
        {
            BuySheepMenu sheepMenu = _delegate.GetComponent<BuySheepMenu>();
            if (sheepMenu)
            {
                sheepMenu.HighLight(gameObject);
            }

            StoreMenu storeMenu = _delegate.GetComponent<StoreMenu>();
            if (storeMenu)
            {
                storeMenu.HighLight(gameObject);
            }

            PostOfficeMenu postMenu = _delegate.GetComponent<PostOfficeMenu>();
            if (postMenu)
            {
                postMenu.Highlight(this);
            }

            CraftsMenu craftsMenu = _delegate.GetComponent<CraftsMenu>();
            if (craftsMenu)
            {
                craftsMenu.Highlight(gameObject);
            }
        }

        EnableBuyButtonFlash(false);
        // Only InitWithItemDef enables the highlight animator, and only on the tutorial target, so
        // tapping that cell moves the flash from the cell to its buy button; other cells just stop
        // any button flash.
        if (QuestManager.Instance.IsTutorialMode() && highLightAnimator.enabled)
        {
            EnableBuyButtonFlash(true);
        }
    }

    public void Deselect()
    {
        highlightButton.GetComponent<Image>().color = new Color(255f, 255f, 255f, 0f);
    }

    /// <summary>
    /// Buy button tapped.
    /// note: BuySheepMenu has to check current money and warning user accordingly
    /// </summary>
    public void buyButtonTapped()
    {
        Debug.Log("Item selected: " + itemID.ToString());
        // play confirm sound
        AudioManager.GetInstance().PlayConfirmSound();

        // _delegate must be set through SetDelegate before this runs, since it is dereferenced
        // here without a null test.
        BuySheepMenu sheepMenu = _delegate.GetComponent<BuySheepMenu>();
        if (null != sheepMenu)
        {
            sheepMenu.BuyItem(this);
        }

        StoreMenu storeMenu = _delegate.GetComponent<StoreMenu>();
        if (null != storeMenu)
        {
            storeMenu.BuyItem(this);
        }

        PostOfficeMenu postMenu = _delegate.GetComponent<PostOfficeMenu>();
        if (null != postMenu)
        {
            postMenu.SendItem(this);
        }

        CraftsMenu craftsMenu = _delegate.GetComponent<CraftsMenu>();
        if (null != craftsMenu)
        {
            craftsMenu.BuyItem(this);
        }
    }

    public void SetDelegate(GameObject obj)
    {
        _delegate = obj;
    }

    /// <summary>
    /// Inits with item def.
    /// </summary>
    /// <param name="itemDef">Item def.</param>
    public void InitWithItemDef(Dictionary<string, object> itemDef)
    {
        // Every key read with the indexer must exist or Dictionary throws KeyNotFoundException;
        // only "limited" is optional.
        itemID = syUtils.GetAsInt(itemDef["uid"]);
        int cashCost = syUtils.GetAsInt(itemDef["cash"]);
        int crystalCost = syUtils.GetAsInt(itemDef["favors"]);
        // A crystal price takes precedence over cash: with cash 500 and favors 3 the button shows
        // "3" on the crystal sprite.
        if (crystalCost > 0)
        {
            buttonText.text = crystalCost.ToString();
            buyButton.image.sprite = crystalSprite;
        }
        else
        {
            buttonText.text = cashCost.ToString();
            buyButton.image.sprite = cashSprite;
        }
            
		int sheepType = syUtils.GetAsInt (itemDef ["sheepType"]);
		SheepTypeDefinition sheepDef = GameManager.Instance.GetSheepDefinition (sheepType);
		// Only the text before the first dot is kept, so an icon name like "sheep_a.png" becomes
		// "Textures/sheep_a", loaded from a Resources folder.
		string iName = sheepDef.iconName.Split ('.') [0];
		string imgName = "Textures/" + iName;

        if (imgName != null) {
            object obj = Resources.Load(imgName, typeof(Sprite));
            Sprite img = obj as Sprite;
            // A missing texture leaves the prefab's icon in place instead of clearing it.
            if (img != null) {
                iconImage.sprite = img;
            }
        }

		int gender = syUtils.GetAsInt (itemDef ["gender"]);
		// Gender 1 shows the female icon and 2 the male one; any other positive value shows the
		// detail icon with whatever sprite it already had, and 0 or below hides it.
		if (gender > 0) {
			detailIcon.gameObject.SetActive (true);
			if (gender == 1) {
				detailIcon.sprite = femaleIcon;
			} else if (gender == 2) {
				detailIcon.sprite = maleIcon;
			}
		} else {
			detailIcon.gameObject.SetActive (false);
		}
		
		PlayerInfo pInfo = PlayerInfo.Instance;
        // Only the currency shown on the button is checked, and a zero cash price is never marked
        // red.
        if (crystalCost > 0)
        {
            if (PlayerInfo.GetCrystalCount() < crystalCost)
            {
                buttonText.color = Color.red;
            }
        }
        else
        {
            if ( cashCost > 0 && pInfo.cash < cashCost)
            {
                buttonText.color = Color.red;
            }
        }

		int levelRequired = syUtils.GetAsInt (itemDef ["level_required"]);
		// The lock compares against the player's level: at level 4 with level_required 5 it shows
		// "Requires level 5".
		if (pInfo.level < levelRequired) {
			lockView.SetActive (true);
			lockText.text = "Requires level " + levelRequired;
		} else {
			lockView.SetActive (false);
		}

        isLimitedImg.gameObject.SetActive(false);
        object limited;
        // A missing "limited" key counts as not limited; only a value of 1 shows the badge.
        if (itemDef.TryGetValue("limited", out limited) && syUtils.GetAsInt(limited) == 1)
        {
            isLimitedImg.gameObject.SetActive(true);
        }

        EnableHighLightFlash(false);
        // The highlight flash marks only the item the current buy-sheep tutorial step asks for,
        // matched by uid.
        if (QuestManager.Instance.IsTutorialMode() &&
            QuestManager.Instance.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_BuySheep &&
            itemID == QuestManager.Instance.GetTutorialBuildItemID())
        {
            EnableHighLightFlash(true);
        }
    }

    public void InitWithVideoAdItem()
    {
        // The id is fixed instead of read from a definition, so menus handling this cell see 200.
        itemID = 200;
        int amount = 5; // 5 crystals
        string imgName = "Textures/shop_crystal1";

        quantityLabel.gameObject.SetActive(true);
        quantityLabel.text = amount.ToString();
        
        buttonText.text = "Video";
        buyButton.image.sprite = blankSprite;

        if (imgName != null)
        {
            object obj = Resources.Load(imgName, typeof(Sprite));
            Sprite img = obj as Sprite;
            if (img != null)
            {
                iconImage.sprite = img;
            }
        }

        detailIcon.gameObject.SetActive(false);
        isLimitedImg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Inits with I ap item def.
    /// </summary>
    /// <param name="itemDef">Item def.</param>
    public void InitWithIAPItemDef(Dictionary<string, object> itemDef)
    {
        // itemID takes the pack amount, read from the same key as the quantity.
        itemID = syUtils.GetAsInt(itemDef["amount"]);
        float cost = syUtils.GetAsFloat(itemDef["cost"]);
        int quantity = syUtils.GetAsInt(itemDef["amount"]);
        quantityLabel.gameObject.SetActive(true);
        // With offerID 1 the label shows half the amount times two, using integer division: an
        // amount of 100 gives "50x2", and 101 also gives "50x2".
        if (GameManager.Instance.offerID == 1)      // special offer on double crystals
        {
            quantityLabel.text = ((int)(quantity / 2)).ToString() + "x2";   
        } 
        else
        {
            quantityLabel.text = quantity.ToString();
        }

        // float.ToString uses the current culture and drops trailing zeros, so 4.99 shows "$4.99"
        // and 5.0 shows "$5".
        buttonText.text = "$" + cost.ToString();
        buyButton.image.sprite = blankSprite;

        // GetFileNameWithoutExtension drops any folder and extension, so "icons/pack.png" becomes
        // "pack".
        string iconName = Path.GetFileNameWithoutExtension(itemDef["iconName"].ToString());
        string imgName = "Textures/" + iconName;

        if (imgName != null)
        {
            object obj = Resources.Load(imgName, typeof(Sprite));
            Sprite img = obj as Sprite;
            if (img != null)
            {
                iconImage.sprite = img;
            }
        }

        detailIcon.gameObject.SetActive(false);
        isLimitedImg.gameObject.SetActive(false);
    }
     
    public void InitWithStoreItemDef(Dictionary<string, object> itemDef)
    {		
		itemID = syUtils.GetAsInt (itemDef ["uid"]);

        int cashAmount = syUtils.GetAsInt(itemDef["cash_amount"]);
        int cost = syUtils.GetAsInt(itemDef["crystal_cost"]);

        // Store items are always priced in crystals, and the quantity label shows the cash the
        // player receives.
        buttonText.text = cost.ToString();
        buyButton.image.sprite = crystalSprite;

        quantityLabel.gameObject.SetActive(true);
        quantityLabel.text = cashAmount.ToString();
        
        string iconName = Path.GetFileNameWithoutExtension(itemDef["iconName"].ToString());
        string imgName = "Textures/" + iconName;

        if (imgName != null)
        {
            object obj = Resources.Load(imgName, typeof(Sprite));
            Sprite img = obj as Sprite;
            if (img != null)
            {
                iconImage.sprite = img;
            }
        }

        detailIcon.gameObject.SetActive(false);

        if (cost > 0)
        {
            if (PlayerInfo.GetCrystalCount() < cost)
            {
                buttonText.color = Color.red;
            }
        }

        isLimitedImg.gameObject.SetActive(false);
        object limited;
        if (itemDef.TryGetValue("limited", out limited) && syUtils.GetAsInt(limited) == 1)
        {
            isLimitedImg.gameObject.SetActive(true);
        }
    }

	public void InitWithGiftItem(Dictionary<string, object> itemDef, int currentLevel)
	{
		itemID = syUtils.GetAsInt (itemDef ["uid"]);
		string iconName = Path.GetFileNameWithoutExtension(itemDef["iconName"].ToString());
		iconName = "Textures/" + iconName;

		// Unlike the other Init methods, a missing texture here sets the icon to null instead of
		// keeping the prefab sprite.
		Sprite img = Resources.Load(iconName, typeof(Sprite)) as Sprite;
		iconImage.sprite = img;
		isLimitedImg.gameObject.SetActive (false);
		buttonText.text = "Send";

		int level = syUtils.GetAsInt (itemDef ["level"]);
		// The lock is only switched on here, never off, so an unlocked gift keeps the lockView
		// state the cell already had.
		if (level > currentLevel) {
			lockView.SetActive (true);
			lockText.text = "Requires Level " + level;
		}
	}

    public void InitWithMaterialItem(Dictionary<string, object> itemDef, int craftsLevel)
    {
        itemID = syUtils.GetAsInt(itemDef["uid"]);
        int cash = syUtils.GetAsInt(itemDef["cash"]);
        int crystalCost = syUtils.GetAsInt(itemDef["crystals"]);
        if (crystalCost > 0)
        {
            buttonText.text = crystalCost.ToString();
            buyButton.image.sprite = crystalSprite;
        }
        else
        {
            buttonText.text = cash.ToString();
            buyButton.image.sprite = cashSprite;
        }

        string iName = itemDef["textureName"].ToString();
        string imgName = "Textures/" + iName;
        if (imgName != null)
        {
            object obj = Resources.Load(imgName, typeof(Sprite));
            Sprite img = obj as Sprite;
            if (img != null)
            {
                iconImage.sprite = img;
            }
        }
        
        PlayerInfo pInfo = PlayerInfo.Instance;
        // Cash and crystal prices are checked separately, and either can turn the label red even
        // when the button shows only the crystal price: cash 100, crystals 2 and player cash 50
        // give a red "2".
        if (cash > 0)
        {
            if (pInfo.cash < cash)
            {
                buttonText.color = Color.red;
            }
        }

        if (crystalCost > 0)
        {
            if (PlayerInfo.GetCrystalCount() < crystalCost)
            {
                buttonText.color = Color.red;
            }
        }

        int level = syUtils.GetAsInt(itemDef["level_required"]);
        // Material locks compare against the crafts level passed in by the caller, not the player
        // level that InitWithItemDef uses.
        if (craftsLevel < level)
        {
            lockView.SetActive(true);
            lockText.text = "Requires level " + level;
        }
        else
        {
            lockView.SetActive(false);
        }

        isLimitedImg.gameObject.SetActive(false);
        object limited;
        if (itemDef.TryGetValue("limited", out limited) && syUtils.GetAsInt(limited) == 1)
        {
            isLimitedImg.gameObject.SetActive(true);
        }
    }  

    public void EnableHighLightFlash(bool enable)
    {
        if (enable)
        {
            highLightAnimator.enabled = true;
        }
        else
        {
            highLightAnimator.enabled = false;
        }
    }

    public void EnableBuyButtonFlash(bool enable)
    {
        if (enable)
        {
            buyButtonAnimator.enabled = true;
        }
        else
        {
            buyButtonAnimator.enabled = false;
            // Disabling an Animator leaves animated values where they were, so the button colour
            // is set back to full alpha by hand.
            buyButton.GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);
        }
    }
}
