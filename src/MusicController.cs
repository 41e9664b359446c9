/*
 * Keeps one music player alive across scene loads and picks its clip from fixed slots: 0 by day, 1
 * by night and 2 for rain. Weather phase changes and StopRaining fade out and restart on the day
 * or night clip; StartRaining fades to the rain clip. The PlayerPrefs key "enableMusic",
 * defaulting to 1, is checked before Start, ChangeMusic, StartRaining and StopRaining play
 * anything. Stop and Restart deactivate and reactivate the whole object.
 */
using System.Collections;
using UnityEngine;

public class MusicController : MonoBehaviour {

    static MusicController instance = null;

    public static MusicController Instance {
        get { return instance; }
    }

    /// <summary>
    /// Indexed by the fixed slots 0, 1 and 2, so rain needs at least three clips.
    /// </summary>
    public AudioClip[] music;
    int currentIndex;
    
    void Awake() {
        // A later copy destroys its own object, so the first instance keeps playing across loads.
        if (instance != null && instance != this) {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }
    void Start() {
        // Defaults to 1, so music plays when the setting was never saved.
        var enable = PlayerPrefs.GetInt("enableMusic", 1); 
        if (enable == 1) {
            // Day or night is read once here; after that only the fades change the clip.
            currentIndex = Weather.Instance.IsDayTime() ? 0 : 1;
            GetComponent<AudioSource>().clip = music[currentIndex];
            GetComponent<AudioSource>().volume = 0.5f;
            GetComponent<AudioSource>().Play();
        }
    }
    
    void OnEnable() {
        Weather.onPhaseChange += ChangeMusic;
    }
    void OnDisable() {
        Weather.onPhaseChange -= ChangeMusic;
    }
    void ChangeMusic() {
        var enable = PlayerPrefs.GetInt("enableMusic", 1);
        if (enable == 1)
            StartCoroutine("Fade");
    }

    /// <summary>
    /// Fades from the current volume in steps of 0.1 every 0.1 s (about 0.6 s from half volume),
    /// then restarts at half volume.
    /// </summary>
    IEnumerator Fade() {
        float volume = GetComponent<AudioSource>().volume;
        while (volume >=0f) {
            GetComponent<AudioSource>().volume = volume;
            yield return new WaitForSeconds(0.1f);
            volume -= 0.1f;
        }

        var enable = PlayerPrefs.GetInt("enableMusic", 1);
        if (enable == 1) {
            // The setting is read again after the fade, so music turned off during the fade stays
            // silent; the last volume written is near zero.
            currentIndex = Weather.Instance.IsDayTime() ? 0 : 1;
            GetComponent<AudioSource>().clip = music[currentIndex];
            GetComponent<AudioSource>().volume = 0.5f;
            GetComponent<AudioSource>().Play();
        }
    }

    IEnumerator FadeToRain() {
        float volume = GetComponent<AudioSource>().volume;
        while (volume >= 0f) {
            GetComponent<AudioSource>().volume = volume;
            yield return new WaitForSeconds(0.1f);
            volume -= 0.1f;
        }

        // Unlike Fade, rain does not check the music setting again after fading out.
        currentIndex = 2; // Start raining
        GetComponent<AudioSource>().clip = music[currentIndex];
        GetComponent<AudioSource>().volume = 0.5f;
        GetComponent<AudioSource>().Play();
    }

    public void Stop() {
        GetComponent<AudioSource>().Stop();
        // Deactivating also runs OnDisable, which removes ChangeMusic, so phase changes cannot
        // restart music until Restart reactivates the object.
        gameObject.SetActive(false);
    }

    public void Restart() {
        gameObject.SetActive(true);
        // Resumes whatever clip was last assigned, without checking the music setting.
        GetComponent<AudioSource>().Play();
    }

    public void StartRaining() {
        var enable = PlayerPrefs.GetInt("enableMusic", 1);
        if (enable == 1)
            StartCoroutine("FadeToRain");
    }

    public void StopRaining() {
        var enable = PlayerPrefs.GetInt("enableMusic", 1);
        if (enable == 1)
            StartCoroutine("Fade");
    }
}
