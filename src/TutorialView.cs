/*
 * Shows a tutorial message and destroys its whole GameObject when dismissed.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialView : MonoBehaviour 
{
	public Text textLabel;

	public void ShowWithMessage(string msg)
	{
		textLabel.text = msg;
	}
	
	public void Dismiss()
	{
		Destroy(this.gameObject);
	}
}
