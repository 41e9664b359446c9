/*
 * A list entry that can be highlighted. Highlight shows its highlight view and passes this object
 * to a CraftsMenu or CityHallMenu found on _delegate. Deselect only hides the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class CraftItem : MonoBehaviour {
	public GameObject lockView;
	
	public Image icon;
	public Text nameLabel;
	
	public Image highlightView;
	public int itemID;
	
	public GameObject _delegate = null;
	
	public void Highlight() {		
		highlightView.gameObject.SetActive(true);
		
		// Both menu types are checked, so a delegate carrying both components is notified twice.
		CraftsMenu craftsDelegate = _delegate.GetComponent<CraftsMenu>();
		if (null != craftsDelegate) {
			craftsDelegate.Highlight(gameObject);
		}
		
		CityHallMenu cityHallDelegate = _delegate.GetComponent<CityHallMenu>();
		if (null != cityHallDelegate) {
			cityHallDelegate.Highlight(gameObject);
		}
	}
	
	public void Deselect() {		
		highlightView.gameObject.SetActive(false);
	}
}
