/*
 * Shows a message box with a confirm button and an optional cancel button, runs the callback for
 * the button pressed, and then removes itself. Dismiss only sets a flag, and the next LateUpdate
 * deactivates and destroys the object, so a callback always runs before the alert goes away.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomAlert : MonoBehaviour 
{
	public Text textLabel;
	public Button confirmButton;
	public Button cancelButton;

	public delegate void confirmBlock();
	public delegate void cancelBlock();

	confirmBlock _onConfirm;
	cancelBlock _onCancel;

	bool willDismiss = false;

	public void ShowWithMessage( string msg, confirmBlock onConfirm, cancelBlock onCancel )
	{
		this.gameObject.SetActive(true);

		textLabel.text = msg;

		_onConfirm = onConfirm;
		_onCancel = onCancel;

		// The cancel button is visible only when a cancel callback is passed.
		if(onCancel != null)
		{
			cancelButton.gameObject.SetActive(true);
		}
		else
		{
			cancelButton.gameObject.SetActive(false);
		}
	}

	public void Confirm()
	{
		if(null != _onConfirm)
		{
			_onConfirm();
		}

		Dismiss();
	}

	public void Cancel()
	{
		if(null != _onCancel)
		{
			_onCancel();
		}

		Dismiss();
	}

	public void SetText(string text)
	{
		textLabel.text = text;
	}

	public void Dismiss()
	{
		willDismiss = true;
	}

	public void LateUpdate()
	{
		if(willDismiss)
		{
			this.gameObject.SetActive(false);
			Destroy(this.gameObject);
		}
	}
}
