/*
 * Plays the full-screen movie, with minimal controls, once when the component starts.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MovieQuad : MonoBehaviour {

    bool hasStartedPlaying;

    void Start() {
        Handheld.PlayFullScreenMovie("TinySheepMovie.mp4", Color.black, FullScreenMovieControlMode.Minimal);
    }
    void Update() {
    }
}
