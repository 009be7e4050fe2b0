// Stand-in for the Unity engine, written for this project: there is no sound device, so sources
// play clips in game time and tell the console what they play.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>
        /// This stub ignores channels and stream, unlike Unity, which records the channel count.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        float clipEnds = float.NegativeInfinity;
        readonly List<float> oneShotEnds = new List<float>();

        public bool isPlaying
        {
            get
            {
                if (Time.time < clipEnds)
                    return true;
                foreach (float end in oneShotEnds)
                    if (Time.time < end)
                        return true;
                return false;
            }
        }

        // Starts clip from the beginning, replacing what it was playing.
        public void Play()
        {
            if (clip == null)
                return;
            clipEnds = Time.time + clip.length;
            Console.WriteLine("[sound] " + name + ": " + clip.name);
        }

        // Plays beside whatever already plays.
        public void PlayOneShot(AudioClip clip)
        {
            oneShotEnds.RemoveAll(end => end <= Time.time);
            oneShotEnds.Add(Time.time + clip.length);
            Console.WriteLine("[sound] " + name + ": " + clip.name);
        }

        public void Stop()
        {
            clipEnds = float.NegativeInfinity;
            oneShotEnds.Clear();
        }
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// This stub stores any name and returns true; Unity returns false when no exposed
        /// parameter has that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return values.TryGetValue(name, out value);
        }
    }
}
