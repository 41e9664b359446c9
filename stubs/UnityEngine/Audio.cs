// Part of the stand-in for the Unity engine: sound and the full-screen movie player. Devices are absent,
// so each logs what it was asked to play and returns.
using System;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public void Play() => Console.WriteLine("AudioSource.Play " + (clip != null ? clip.name : "(no clip)"));
        public void Stop() => Console.WriteLine("AudioSource.Stop " + (clip != null ? clip.name : "(no clip)"));
    }

    public enum FullScreenMovieControlMode { Minimal, Hidden }

    public static class Handheld
    {
        public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) =>
            Console.WriteLine("Handheld.PlayFullScreenMovie " + path + " (" + controlMode + ")");
    }
}
