using UnityEngine;

/// <summary>
/// Plays the game's sound effects, loaded by name from Resources/Sounds, through its AudioSource.
/// Silent while isEnabled is off (the "enableSoundFX" setting, switched by SettingsMenu).
/// </summary>
public class AudioManager : MonoBehaviour
{
    static AudioManager instance = null;

    public bool isEnabled = true;
    AudioSource _source;

    public static AudioManager GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        isEnabled = PlayerPrefs.GetInt("enableSoundFX", 1) == 1;
        _source = GetComponent<AudioSource>();
        if (_source == null) {
            _source = gameObject.AddComponent<AudioSource>();
        }
    }

    public void PlaySound(string clipName)
    {
        if (!isEnabled) {
            return;
        }
        _source.clip = Resources.Load("Sounds/" + clipName, typeof(AudioClip)) as AudioClip;
        _source.Play();
    }

    public void PlayConfirmSound()
    {
        PlaySound("02_ui_confirm_01");
    }

    public void PlayCancelSound()
    {
        PlaySound("03_ui_cancel_01");
    }
}
