/*
 * Keeps the sound effects and music on/off settings in PlayerPrefs as 0 or 1. The same value
 * indexes the icon arrays, so each array needs at least two sprites, with off at index 0 and on at
 * index 1. Start sets both icons, applies only the saved sound setting to the AudioManager, and
 * hides the panel. Each toggle flips its setting, saves it and applies it. The credits menu is
 * hidden through its Animator and deactivated after a short delay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SettingsMenu : MonoBehaviour 
{
	public bool isShowing = false;
	public GameObject settingsPanel;
	public Image soundEnabledButton;
	public Image musicEnabledButton;
	public Sprite[] soundIcons;
	public Sprite[] musicIcons;
	public GameObject creditMenu;
	public AudioManager audioMan;

	public void Start()
	{
		// A default of 1 means both settings count as on before anything is saved.
		int soundEnabled = PlayerPrefs.GetInt("enableSoundFX", 1);
		int musicEnabled = PlayerPrefs.GetInt("enableMusic", 1);

		musicEnabledButton.sprite = musicIcons[musicEnabled];
		soundEnabledButton.sprite = soundIcons[soundEnabled];

		if (soundEnabled == 0)
		{
			audioMan.isEnabled = false;
		}
		else
		{
			audioMan.isEnabled = true;
		}
		
		Dismiss();
	}

	public void Show()
	{
		if(isShowing)
		{
			// Show acts as a toggle, so calling it while the panel is open closes the panel.
			Dismiss();
		}
		else
		{
			isShowing = true;
			settingsPanel.SetActive(true);
		}
	}

	public void Dismiss()
	{
		settingsPanel.SetActive(false);
		isShowing = false;
	}

	public void ToggleSound()
	{
		int soundEnabled = PlayerPrefs.GetInt("enableSoundFX", 1);
		// Flips the stored value: 1 becomes 0, and 0 or any other value becomes 1.
		soundEnabled = (soundEnabled == 1) ? 0 : 1;
		PlayerPrefs.SetInt("enableSoundFX",  soundEnabled);
		PlayerPrefs.Save();

		if (soundEnabled == 0)
		{
			audioMan.isEnabled = false;
		}
		else
		{
			audioMan.isEnabled = true;
		}

		soundEnabledButton.sprite = soundIcons[soundEnabled];
	}

	public void ToggleMusic()
	{
		int musicEnabled = PlayerPrefs.GetInt("enableMusic", 1);
		musicEnabled = (musicEnabled == 1) ? 0 : 1;
		PlayerPrefs.SetInt("enableMusic",  musicEnabled);

		if (musicEnabled == 0)
		{
			// Music is handled by MusicController rather than the AudioManager used for sound
			// effects.
			MusicController.Instance.Stop();
		}
		else
		{
			MusicController.Instance.Restart();
		}

		PlayerPrefs.Save();
		musicEnabledButton.sprite = musicIcons[musicEnabled];
	}

	public void ShowCredits()
	{
		creditMenu.SetActive(true);
		Animator anim = creditMenu.GetComponent<Animator>();
		anim.SetBool("isHidden", false);
	}
	
	public void DismissCredits()
	{
		Animator anim = creditMenu.GetComponent<Animator>();
		anim.SetBool("isHidden", true);
		StartCoroutine("CheckFadedOut");
	}
	
	IEnumerator CheckFadedOut() 
	{
		// Deactivates 0.1 seconds after the hide flag is set, whether or not the animation has
		// finished by then.
		yield return new WaitForSeconds(0.1F);
		creditMenu.SetActive(false);
	}
}
