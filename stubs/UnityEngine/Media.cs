// Plain stand-in for Unity's AudioSource, AudioClip, Animator and VideoPlayer: they keep state only, no sound or video (written from what the game's scripts call).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool playOnAwake = true;
        [NonSerialized] bool playing;

        public bool isPlaying { get { return playing; } }

        void Awake() { if (playOnAwake) Play(); }

        /// <summary>
        /// No clip length is tracked, so a non-looping clip stays playing until Stop. In Unity,
        /// isPlaying turns false once the clip ends.
        /// </summary>
        public void Play() { playing = clip != null; }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] string state = "";

        public void SetBool(string name, bool value) { bools[name] = value; }
        public void SetTrigger(string name) { triggers.Add(name); }
        public void Play(string stateName) { state = stateName; }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool playOnAwake = true;
        public ulong frameCount = 300;
        [NonSerialized] public long frame;
        [NonSerialized] bool playing;

        public bool isPlaying { get { return playing; } }

        void Awake() { if (playOnAwake) Play(); }

        void Update()
        {
            if (!playing) return;
            if (frame + 1 < (long)frameCount) frame++;
            else playing = false;
        }

        public void Play() { playing = frameCount > 0; }
        public void Pause() { playing = false; }
    }
}
