/*
 * Shows one inventory slot. Highlight makes the highlight image visible and raises the static
 * OnHighlight event for listeners. Deselect stops the flashing and hides the highlight by setting
 * the image's alpha to zero.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour {
	public Image icon;
	public Text valueLabel;
	public GameObject highLightView;
    public GameObject lockView;
    public ulong itemUID;
    public int itemTypeID;
    public Animator highLightFlashAnimator;

	public delegate void HighlightDelegate(InventoryItem item);

	/// <summary>
	/// The event is static, so one subscriber hears highlights from every slot.
	/// </summary>
	public static event HighlightDelegate OnHighlight;
	
	public void Highlight(){
		highLightView.gameObject.GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);

		if(OnHighlight != null){
			OnHighlight(this);
		}
	}
	
	public void Deselect(){

        EnableFlashing(false);
		highLightView.gameObject.GetComponent<Image>().color = new Color(255f, 255f, 255f, 0f);
	}

    public void EnableFlashing(bool enable){
        if ( enable == true ) {
            highLightView.SetActive( true );
            highLightFlashAnimator.enabled = true;
        }
        else {
            // Turning flashing off leaves highLightView active; Deselect hides it by clearing the
            // image's alpha instead.
            highLightFlashAnimator.enabled = false;
        }
    }
}
