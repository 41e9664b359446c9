/*
 * Holds the icon image and title text for one booster slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoosterSlot : MonoBehaviour 
{
	public Image   icon;	
	public Text    titleLabel;			      	
}
